using System.Globalization;

namespace Artemis.Services
{
    /// <summary>
    /// Holds the current culture and the list of supported languages; culture changes go through
    /// SetCultureInfo.
    /// </summary>
    public interface ICultureTool
    {
        /// <summary>
        /// Zwraca aktualnie ustawioną kulturę
        /// </summary>
        CultureInfo CurrentCulture { get; }

        /// <summary>
        /// Zwraca aktualnie ustawiony UI
        /// </summary>
        CultureInfo CurrentUICulture { get; }

        /// <summary>
        /// Lista obsługiwanych języków
        /// </summary>
        public List<Language> Languages { get; }

        /// <summary>
        /// Ustawienie kultury po podaniu odpowiedniego kodu
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool SetCultureInfo(string code);

        /// <summary>
        /// Zwraca informacje o języku na podstawie kodu
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public Language GetLanguageByCode(string code);
    }
}
