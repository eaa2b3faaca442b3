namespace Artemis.Services
{
    /// <summary>
    /// Kodowanie tekstu przekazywanego do udostępnienia jako plik.
    /// </summary>
    public enum ShareFileEncoding
    {
        /// <summary>
        /// Zwykłe UTF-8 bez BOM - domyślne kodowanie tekstów.
        /// </summary>
        Utf8 = 0,


        /// <summary>
        /// UTF-8 z dodanym BOM - preferuje np. Excel przy CSV.
        /// </summary>
        Utf8WithBom = 1
    }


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
