namespace Artemis.Services
{
    /// <summary>
    /// Usługa przekazywania tekstów do udostępnienia jako plików - Udostępnij / Zapisz do plików.
    /// </summary>
    public interface IShareFileService
    {
        /// <summary>
        /// Udostępnia tekst jako plik tekstowy.
        /// </summary>
        /// <param name="fileName">Proponowana nazwa pliku.</param>
        /// <param name="content">Zawartość tekstowa pliku.</param>
        /// <param name="encoding">Kodowanie zapisu pliku.</param>
        /// <param name="title">Tytuł arkusza udostępniania (Windows); pominięty - nazwa pliku.</param>
        /// <param name="token">Token anulowania operacji.</param>
        /// <returns>True, gdy wywołanie przekazano systemowi udostępniania.</returns>
        Task<bool> ShareTextFileAsync(string fileName, string content, ShareFileEncoding encoding, string? title = null, CancellationToken token = default);
    }
}
