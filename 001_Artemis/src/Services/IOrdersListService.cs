/*
 * Declares an asynchronous order search over a caller-supplied data provider, filtered by criteria
 * arguments.
 */
using Artemis.Bussiness.Data;
using Artemis.Data;


namespace Artemis.Services
{
    public interface IOrdersListService
    {
        Task<ArtSearchResult<ArtOrder>> LoadOrders(IArtemisDataProvider dataProvider, LoadOrdersArgs args, CancellationToken token = default);
    }
}
