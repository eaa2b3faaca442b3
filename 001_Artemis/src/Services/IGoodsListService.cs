/*
 * Declares an asynchronous goods search that takes a caller-supplied data provider, criteria
 * arguments and a cancellation token.
 */
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Shared.Data;


namespace Artemis.Services
{
    public interface IGoodsListService
    {
        Task<ArtSearchResult<GoodsItem>> LoadGoods(IArtemisDataProvider dataProvider, LoadGoodsArgs args, CancellationToken token = default);
    }
}
