/*
 * Contract for loading users as a search result from a caller-supplied data provider, using load
 * arguments and an optional cancellation token.
 */
using System.Threading.Tasks;
using System.Threading;
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Shared.Data;

namespace Artemis.Services
{
    public interface IUsersListService
    {
        Task<ArtSearchResult<User>> LoadUsers(IArtemisDataProvider dataProvider, LoadUsersArgs args, CancellationToken token = default);
    }
}
