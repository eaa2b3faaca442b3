namespace Artemis.Services
{
    /// <summary>
    /// Wynik wyboru pliku CSV do importu.
    /// </summary>
    /// <param name="FileName">Nazwa wskazanego pliku CSV.</param>
    /// <param name="Content">Zawartość pliku CSV odczytana przez przeglądarkę.</param>
    public sealed record CsvImportPickResult(string FileName, string Content);


    /// <summary>
    /// Usługa otwierająca w przeglądarce systemowe okno Otwórz dla pliku CSV.
    /// </summary>
    public interface ICsvImportFilePicker
    {
        /// <summary>
        /// Otwiera okno wyboru pliku CSV i zwraca treść pliku. Po wyborze użytkownika wynik
        /// jest zwracany asynchronicznie, więc komponent może uruchamiać okno poleceniem przycisku.
        /// </summary>
        /// <param name="token">Token anulowania operacji.</param>
        /// <returns>Wynik wyboru pliku, albo null gdy użytkownik zamknął okno bez wyboru.</returns>
        Task<CsvImportPickResult?> PickCsvAsync(CancellationToken token = default);
    }
}
