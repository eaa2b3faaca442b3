#pragma warning disable CA1416


namespace Artemis.Services
{
    /// <summary>
    /// Stores user preferences under string keys; useSecureStorage picks secure storage instead of
    /// plain preferences.
    /// </summary>
    public interface ICustomPreferences
    {
        /// <summary>
        /// Pobiera wartość
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="useSecureStorage"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        ValueTask<T> GetItemAsync<T>(string key, bool useSecureStorage = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Pobiera wartość
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="useSecureStorage"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        ValueTask<T> GetItemOrDefaultAsync<T>(string key, T defaultValue = default, bool useSecureStorage = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Zapisuje wartość
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <param name="useSecureStorage"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        ValueTask SetItemAsync<T>(string key, T data, bool useSecureStorage = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sprawdza czy dane istnieją
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default);

        /// <summary>
        /// Usuwa wczesiniej zapisane dane
        /// </summary>
        /// <param name="key"></param>
        /// <param name="useSecureStorage"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        ValueTask RemoveItemAsync(string key, bool useSecureStorage = false, CancellationToken cancellationToken = default);
    }
}
