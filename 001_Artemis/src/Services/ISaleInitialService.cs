using Artemis.Data;

namespace Artemis.Services
{
    public interface ISaleInitialService
    {
        /// <summary>
        /// The local database the sale data is loaded from.
        /// </summary>
        IArtemisDataProvider DataProvider { get; }

        /// <summary>Sends the queued documents of the sync outbox to the cloud; true when all went.</summary>
        Task<bool> SyncOutboxService(IProgress<ProgressInfo> pg, CancellationToken token);

        /// <summary>Loads the order states from the cloud into the local database.</summary>
        Task<bool> ReloadStatesFromServer(CancellationToken token);

        /// <summary>Loads the users from the cloud into the local database.</summary>
        Task<bool> ReloadUsersFromServer(bool useIntegrationUserGuid, CancellationToken token);
    }
}
