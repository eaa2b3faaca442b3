using Artemis.Bussiness.Data;
using Artemis.Shared.Data;

namespace Artemis.Data
{
    /// <summary>
    /// Access to the program's local database.
    /// </summary>
    public interface IArtemisDataProvider
    {
        /// <summary>
        /// True when the database must be upgraded before the program may work with it.
        /// </summary>
        Task<bool> IsMigrationDatabaseRequired();

        /// <summary>
        /// The venue's settings; defaults when the database holds none yet.
        /// </summary>
        Task<ApplicationSettings> GetApplicationSettings();

        /// <summary>
        /// Closes every open connection to the database, so its file can be replaced.
        /// </summary>
        Task CloseDatabaseConnections(CancellationToken ct);

        /// <summary>
        /// The venue's users by display name; none when the database holds none yet.
        /// </summary>
        Task<ArtSearchResult<User>> SearchUsers(LoadUsersArgs args, CancellationToken token = default);

        /// <summary>
        /// The receipts (sales and refunds) made since <paramref name="from"/>.
        /// </summary>
        Task<List<ArtReceipt>> GetReceiptsSince(DateTime from);

        /// <summary>
        /// The number of orders not yet closed.
        /// </summary>
        Task<int> CountOpenOrders();

        /// <summary>
        /// The print tasks not yet printed (neither done nor cancelled), oldest first.
        /// </summary>
        Task<List<PrintQueueItem>> GetUnprintedPrintTasks();
    }
}
