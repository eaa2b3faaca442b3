namespace Artemis.Services
{
    /// <summary>
    /// Reads and writes values in browser cookies, keyed by name and typed by the caller.
    /// </summary>
    public interface ICookieService
    {
        /// <summary>
        /// Pozwala odczytac wartość z ciasteczka w przeglądarce
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        ValueTask<T> GetCookieValue<T>(string key, T defaultValue);

        /// <summary>
        /// Pozwala ustawic wartość w ciasteczku w przeglądarce
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        ValueTask SetCookieValue<T>(string key, T value);
    }
}
