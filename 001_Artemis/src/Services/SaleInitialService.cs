/*
 * Syncs this device with the server. It pushes the sync outbox without order tasks, and reloads
 * order states and users from the API into local storage. Each reload records its outcome under
 * its kind through SetSyncVersion: null on success, or the exception message on failure, after
 * which the exception is rethrown to the caller.
 */
using Artemis.Data;
using Artemis.Shared.Api;

namespace Artemis.Services
{
    public class SaleInitialService : ISaleInitialService
    {
        private readonly IApiSyncService _api;

        public SaleInitialService(IArtemisDataProvider dataProvider, IApiSyncService api)
        {
            DataProvider = dataProvider;
            _api = api;
        }

        public IArtemisDataProvider DataProvider { get; }

        public Task<bool> SyncOutboxService(IProgress<ProgressInfo> pg, CancellationToken token) =>
            SyncOutboxSender.SendAsync(DataProvider, _api, orderTasks: false, pg, token);

        public Task<bool> ReloadStatesFromServer(CancellationToken token) =>
            ReloadAsync("states", async () => await DataProvider.SaveOrderStates(await _api.GetOrderStatesAsync(token).ConfigureAwait(false), token).ConfigureAwait(false), token);

        public Task<bool> ReloadUsersFromServer(bool useIntegrationUserGuid, CancellationToken token) =>
            ReloadAsync("users", async () => await DataProvider.SaveUsers(await _api.GetUsersAsync(useIntegrationUserGuid, token).ConfigureAwait(false), token).ConfigureAwait(false), token);

        /// <summary>A reload notes its version, or its error before the error goes on to the caller.</summary>
        private async Task<bool> ReloadAsync(string kind, Func<Task> reload, CancellationToken token)
        {
            try
            {
                await reload().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellations skip this note and reach the caller unchanged; any other error is
                // recorded first and then rethrown with its stack intact.
                await DataProvider.SetSyncVersion(kind, ex.Message, token).ConfigureAwait(false);
                throw;
            }
            // Success clears any earlier error note by storing null. The method therefore returns
            // true or throws, and never returns false.
            await DataProvider.SetSyncVersion(kind, null, token).ConfigureAwait(false);
            return true;
        }
    }
}
