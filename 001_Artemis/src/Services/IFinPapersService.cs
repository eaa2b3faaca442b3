using Artemis.Bussiness.Data;
using Artemis.Data;

namespace Artemis.Services;


/// <summary>
/// Loads financial documents through the given data provider, so the caller decides which data
/// source is used.
/// </summary>
public interface IFinPapersService
{
    /// <summary>
    /// Pobiera listę obiektów raportujących finansowanie.
    /// </summary>
    /// <param name="dataProvider">Provider danych Artemis.</param>
    /// <param name="args">Kryteria wyszukiwania.</param>
    /// <param name="token">Token anulowania operacji.</param>
    /// <returns>Lista obiektów ArtReceipt.</returns>
    public Task<ArtSearchResult<ArtReceipt>> LoadFinPapers(IArtemisDataProvider dataProvider, LoadFinPapersArgs args, CancellationToken token = default);
}
