using Artemis.Data;
using Artemis.Shared.Api;

namespace Artemis.Services
{
    public class HybridOrdersService : IHybridOrdersService
    {
        // A new service serves each tick: what the cloud last said is kept for them all.
        private static volatile bool _enabled;
        private static DateTime _lastPullServerUtc = DateTime.MinValue;

        private readonly IArtemisDataProvider _db;
        private readonly IApiSyncService _api;

        public HybridOrdersService(IArtemisDataProvider db, IApiSyncService api)
        {
            _db = db;
            _api = api;
        }

        public bool IsEnabled => _enabled;

        /// <summary>Out of reach or refused (a local company has no cloud), the settings last kept in the database stand.</summary>
        public async Task RefreshEnabledAsync(CancellationToken token)
        {
            HybridOrdersSettings settings;
            try
            {
                settings = await _api.GetHybridOrdersSettingsAsync(token).ConfigureAwait(false);
                await _db.SaveHybridOrdersSettings(settings, token).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                settings = await _db.GetHybridOrdersSettings(token).ConfigureAwait(false);
            }
            _enabled = settings.Enabled;
        }

        /// <summary>Only what changed since the last pull comes; the first pull takes all.</summary>
        public async Task PullAsync(CancellationToken token)
        {
            var (orders, serverTime) = await _api.GetHybridOrdersAsync(_lastPullServerUtc, token).ConfigureAwait(false);
            if (orders.Count > 0)
                await _db.SaveOrders(orders, token).ConfigureAwait(false);
            _lastPullServerUtc = serverTime;
        }

        public Task PushPendingAsync(CancellationToken token) =>
            SyncOutboxSender.SendAsync(_db, _api, orderTasks: true, null, token);

        public Task TouchLocksAsync(CancellationToken token) => _api.TouchHybridLocksAsync(token);
    }
}
