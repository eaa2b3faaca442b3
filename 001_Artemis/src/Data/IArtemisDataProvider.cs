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
        /// The venue's global settings; null when the database holds none.
        /// </summary>
        Task<GlobalSettingsRow> GetGlobalSettings(CancellationToken token = default);

        /// <summary>
        /// The newest PLU report; null when none was made yet.
        /// </summary>
        Task<ArtPluReport> GetLastPluReport(CancellationToken token = default);

        /// <summary>
        /// The months (yyyyMM) that have an interval report.
        /// </summary>
        Task<List<int>> GetIntervalReportPeriods(CancellationToken token = default);

        /// <summary>
        /// The receipts made in [from, to).
        /// </summary>
        Task<List<ArtReceipt>> GetReceipts(DateTime from, DateTime to, CancellationToken token = default);

        /// <summary>
        /// The lines of the receipts made in [from, to).
        /// </summary>
        Task<List<ArtReceiptRecordItem>> GetReceiptItems(DateTime from, DateTime to, CancellationToken token = default);

        /// <summary>
        /// Stores new rows (reports, their lines, e-mails), all or none.
        /// </summary>
        Task InsertRows(IEnumerable<object> rows, CancellationToken token = default);

        /// <summary>
        /// Stores the changes of a row.
        /// </summary>
        Task UpdateRow(object row, CancellationToken token = default);

        /// <summary>
        /// The oldest e-mails of the given kinds not yet sent, at most <paramref name="max"/>.
        /// </summary>
        Task<List<EmailOutboxItem>> GetPendingEmails(string[] kinds, int max, CancellationToken token = default);

        /// <summary>Waiting outbox entries counted by record type, with the oldest of each.</summary>
        Task<List<SyncOutboxPendingCount>> GetSyncOutboxPendingCounts(CancellationToken token = default);

        /// <summary>Waiting outbox entries, oldest first: the order tasks or all the other documents.</summary>
        Task<List<SyncOutboxItem>> GetSyncOutboxPending(bool orderTasks, CancellationToken token = default);

        /// <summary>Stores an outbox entry (a new one is queued).</summary>
        Task SaveSyncOutboxItem(SyncOutboxItem item, CancellationToken token = default);

        /// <summary>The local data versions by kind, the last reload and its last error.</summary>
        Task<SyncVersionsState> GetSyncVersions(CancellationToken token = default);

        /// <summary>Notes a reload of a kind of data: its new version, or its error (the version stays).</summary>
        Task SetSyncVersion(string kind, string error, CancellationToken token = default);

        /// <summary>The schema version of the database (its user_version).</summary>
        Task<int> GetDatabaseVersion(CancellationToken token = default);

        /// <summary>The rooms with their tables.</summary>
        Task<LocalRooms> GetLocalRooms(CancellationToken token = default);

        /// <summary>The hybrid orders settings last given by the cloud; defaults when none.</summary>
        Task<HybridOrdersSettings> GetHybridOrdersSettings(CancellationToken token = default);

        Task SaveHybridOrdersSettings(HybridOrdersSettings settings, CancellationToken token = default);

        /// <summary>Replaces the users with the given ones.</summary>
        Task SaveUsers(List<User> users, CancellationToken token = default);

        /// <summary>Replaces the order states with the given ones.</summary>
        Task SaveOrderStates(List<ArtOrderState> states, CancellationToken token = default);

        /// <summary>Adds the orders or updates them.</summary>
        Task SaveOrders(List<ArtOrder> orders, CancellationToken token = default);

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
