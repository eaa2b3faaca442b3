using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Shared.Data;

namespace Artemis.Shared.Api
{
    /// <summary>
    /// The cloud's sync calls, made with the device token. A call the cloud refuses or can't be
    /// reached for throws, except the status report, which answers false.
    /// </summary>
    public interface IApiSyncService
    {
        Task<bool> ReportSyncStatusToServerAsync(SyncStatusReport report, CancellationToken token);

        /// <summary>Sends one queued document (an order task is applied to the cloud's orders).</summary>
        Task SendOutboxItemAsync(SyncOutboxItem item, CancellationToken token);

        Task<List<ArtOrderState>> GetOrderStatesAsync(CancellationToken token);

        /// <summary>The venue's users; keyed by their integration guid where asked and set.</summary>
        Task<List<User>> GetUsersAsync(bool useIntegrationUserGuid, CancellationToken token);

        Task<HybridOrdersSettings> GetHybridOrdersSettingsAsync(CancellationToken token);

        /// <summary>The orders changed in the cloud after <paramref name="sinceUtc"/>, and the cloud's time of the answer.</summary>
        Task<(List<ArtOrder> Orders, DateTime ServerTimeUtc)> GetHybridOrdersAsync(DateTime sinceUtc, CancellationToken token);

        /// <summary>Extends the locks this device holds on orders; answers how many.</summary>
        Task<int> TouchHybridLocksAsync(CancellationToken token);
    }
}
