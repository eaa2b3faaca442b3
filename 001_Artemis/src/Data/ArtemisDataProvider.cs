/*
 * Reads and writes the local SQLite database file at the path given to the constructor. Each
 * public method hands a lambda to one of two helpers. ReadAsync opens a read-only connection on a
 * worker thread and returns the caller's empty value when the file or the named table is missing.
 * WriteAsync opens a writable connection, creates any table from the Tables list that is missing,
 * and runs the lambda in one immediate transaction. No connection outlives a call, so the path is
 * the only shared state. Reads find rows only after some write has created the file and its
 * schema.
 */
using Artemis.Bussiness.Data;
using Artemis.Shared.Data;
using Newtonsoft.Json;
using SQLite;

namespace Artemis.Data
{
    /// <summary>
    /// The program's local SQLite database (sqlite-net). The schema version of a database is kept
    /// in its user_version.
    /// </summary>
    public class ArtemisDataProvider : IArtemisDataProvider
    {
        /// <summary>
        /// Schema version this code works with; the same number BackupDataService writes into
        /// backups. A database with a lower version must be migrated first.
        /// </summary>
        public const int DbSchemaVersion = 0;

        /// <summary>
        /// Set once. A null or empty path makes every read return its empty value.
        /// </summary>
        private readonly string _databasePath;

        public ArtemisDataProvider(string databasePath)
        {
            _databasePath = databasePath;
        }

        /// <summary>
        /// With DbSchemaVersion 0, a file whose user_version is 0 gives 0 &lt; 0, which is false.
        /// </summary>
        public async Task<bool> IsMigrationDatabaseRequired()
            // No database yet means nothing to migrate.
            => await ReadAsync(null, c => c.ExecuteScalar<int>("PRAGMA user_version;"), DbSchemaVersion).ConfigureAwait(false) < DbSchemaVersion;

        /// <summary>
        /// A null from ReadAsync (no file, no table or no row) becomes a new settings object, so
        /// callers always get an instance; on that object IsRestaurant is false and Legislative is
        /// 0.
        /// </summary>
        public async Task<ApplicationSettings> GetApplicationSettings()
            => await ReadAsync("ApplicationSettings", c => c.Table<ApplicationSettings>().FirstOrDefault(), null).ConfigureAwait(false)
                ?? new ApplicationSettings();

        public Task CloseDatabaseConnections(CancellationToken ct)
        {
            // There is nothing to close: every read and write opens its own connection and
            // disposes it before its task ends.
            return Task.CompletedTask;
        }

        /// <summary>The tables the program writes to.</summary>
        private static readonly Type[] Tables = { typeof(ApplicationSettings), typeof(User),
                typeof(ArtReceipt), typeof(ArtReceiptRecordItem), typeof(ArtOrder), typeof(SyncOutboxItem),
                typeof(SyncKindVersion), typeof(HybridOrdersSettings), typeof(ArtOrderState), typeof(SaleRoomTable),
                typeof(GlobalSettingsRow), typeof(ArtIntervalReport), typeof(ArtPluReport), typeof(ArtPluReportItem), typeof(EmailOutboxItem),
                typeof(PrintQueueItem) };

        public async Task<ArtSearchResult<User>> SearchUsers(LoadUsersArgs args, CancellationToken token = default)
        {
            var users = await ReadAsync("User", c =>
            {
                var query = c.Table<User>();
                // The comparison with true makes a null args apply no filter, so all users are
                // returned, inactive ones included.
                if (args?.ShowOnlyActive == true)
                    query = query.Where(u => u.Active);
                // The sort runs in SQL, so users with a null DisplayName come first, because
                // SQLite orders NULL before any text.
                return query.OrderBy(u => u.DisplayName).ToList();
            }, new List<User>()).ConfigureAwait(false);
            return new ArtSearchResult<User> { Items = users };
        }

        public async Task<GlobalSettingsRow> GetGlobalSettings(CancellationToken token = default)
        {
            var row = await ReadAsync("GlobalSettings", c => c.Table<GlobalSettingsRow>().FirstOrDefault(), null).ConfigureAwait(false);
            // Only Json is a column; RawSettings is marked Ignore and is filled here. A null or
            // empty Json gives a GlobalSettings whose AutoReports is null. A missing row stays
            // null rather than becoming defaults.
            if (row != null)
                row.RawSettings = string.IsNullOrEmpty(row.Json) ? new GlobalSettings() : JsonConvert.DeserializeObject<GlobalSettings>(row.Json);
            return row;
        }

        /// <summary>
        /// Returns only the header row with the newest CreateDate. Items is marked Ignore, so it
        /// stays an empty list because no item rows are read here.
        /// </summary>
        public Task<ArtPluReport> GetLastPluReport(CancellationToken token = default)
            => ReadAsync("ArtPluReport", c => c.Table<ArtPluReport>().OrderByDescending(r => r.CreateDate).FirstOrDefault(), null);

        /// <summary>
        /// Returns one entry per stored report. Period is indexed but not unique, so two reports of
        /// the same month both appear.
        /// </summary>
        public Task<List<int>> GetIntervalReportPeriods(CancellationToken token = default)
            => ReadAsync("ArtIntervalReport", c => c.QueryScalars<int>("SELECT Period FROM ArtIntervalReport"), new List<int>());

        /// <summary>
        /// The range is half-open. From the first of a month to the first of the next covers that
        /// whole month once, and a receipt made exactly at to falls into the next range.
        /// </summary>
        public Task<List<ArtReceipt>> GetReceipts(DateTime from, DateTime to, CancellationToken token = default)
            => ReadAsync("ArtReceipt", c => c.Table<ArtReceipt>().Where(r => r.CreateDate >= from && r.CreateDate < to).ToList(), new List<ArtReceipt>());

        /// <summary>
        /// The lines carry no date of their own, so the range is applied to the parent receipt's
        /// CreateDate through the join; the dates are bound as ? parameters.
        /// </summary>
        public Task<List<ArtReceiptRecordItem>> GetReceiptItems(DateTime from, DateTime to, CancellationToken token = default)
            => ReadAsync("ArtReceiptRecordItem", c => c.Query<ArtReceiptRecordItem>(
                "SELECT i.* FROM ArtReceiptRecordItem i JOIN ArtReceipt r ON r.Guid = i.ReceiptGuid WHERE r.CreateDate >= ? AND r.CreateDate < ?", from, to),
                new List<ArtReceiptRecordItem>());

        /// <summary>
        /// All rows go into one transaction through WriteAsync, so if any insert throws, the
        /// rollback removes every row. Each row's runtime type picks its table, and WriteAsync
        /// creates tables only for the types in Tables.
        /// </summary>
        public Task InsertRows(IEnumerable<object> rows, CancellationToken token = default)
            => WriteAsync(c =>
            {
                foreach (var row in rows)
                    c.Insert(row);
            });

        /// <summary>
        /// Finds the row by its primary key. A row that is not in the table is not inserted.
        /// </summary>
        public Task UpdateRow(object row, CancellationToken token = default)
            => WriteAsync(c => c.Update(row));

        public Task<List<EmailOutboxItem>> GetPendingEmails(string[] kinds, int max, CancellationToken token = default)
        {
            // A list, not the array: the array's Contains would bind to a span, which sqlite-net can't translate.
            var kindList = kinds.ToList();
            // Returns only unsent items, ordered by the autoincrement Id, which is insertion
            // order. Take(max) becomes a LIMIT, so max 0 returns nothing; a null kinds throws at
            // ToList before any read.
            return ReadAsync("EmailOutbox", c => c.Table<EmailOutboxItem>().Where(e => e.SentAt == null && kindList.Contains(e.Kind))
                .OrderBy(e => e.Id).Take(max).ToList(), new List<EmailOutboxItem>());
        }

        /// <summary>
        /// Runs a read on its own connection (jobs run in parallel, and a pooled connection closed
        /// by one would fail the other); <paramref name="empty"/> when the file or the table (if
        /// named) is missing.
        /// </summary>
        private Task<T> ReadAsync<T>(string table, Func<SQLiteConnection, T> read, T empty) => Task.Run(() =>
        {
            // Checked before opening, because a read-only open cannot create the file; a missing
            // file gives the empty value rather than an error.
            if (string.IsNullOrEmpty(_databasePath) || !File.Exists(_databasePath))
                return empty;
            // ReadOnly keeps a read from creating or changing the file. BusyTimeout lets it wait
            // up to 10 s for a writer's lock before it fails.
            using var connection = new SQLiteConnection(_databasePath, SQLiteOpenFlags.ReadOnly) { BusyTimeout = TimeSpan.FromSeconds(10) };
            var exists = table == null || connection.ExecuteScalar<int>(
                "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", table) > 0;
            // read runs while the connection is open, and the using statement disposes it
            // afterwards. So read must return materialized results such as lists, not a lazy
            // query.
            return exists ? read(connection) : empty;
        });

        /// <summary>
        /// Runs a write in a transaction on its own connection; creates the tables it lacks. The
        /// transaction takes the write lock at once: one that read first could not get it while
        /// another writer waits, and would fail at once.
        /// </summary>
        private Task WriteAsync(Action<SQLiteConnection> write) => Task.Run(() =>
        {
            // Without the ReadOnly flag the default flags open the file for writing and create it
            // when it does not exist.
            using var connection = new SQLiteConnection(_databasePath) { BusyTimeout = TimeSpan.FromSeconds(10) };
            // Runs before the transaction on every write, so the first write to a new file creates
            // the whole schema that later reads look for.
            connection.CreateTables(CreateFlags.None, Tables);
            connection.Execute("BEGIN IMMEDIATE");
            try
            {
                write(connection);
                // Reached only when write returned without throwing.
                connection.Execute("COMMIT");
            }
            catch
            {
                // The rollback undoes every statement of write, and the rethrow makes the caller's
                // task fault with the original exception.
                connection.Execute("ROLLBACK");
                throw;
            }
        });

        /// <summary>
        /// Groups unsent entries by EntityType. The aliases Count and OldestTicks let the columns
        /// map onto the result type by name.
        /// </summary>
        public Task<List<SyncOutboxPendingCount>> GetSyncOutboxPendingCounts(CancellationToken token = default) =>
            ReadAsync("SyncOutbox", c => c.Query<SyncOutboxPendingCount>(
                "SELECT EntityType, count(*) AS Count, min(CreatedTicks) AS OldestTicks FROM SyncOutbox WHERE SentAt IS NULL GROUP BY EntityType"),
                new List<SyncOutboxPendingCount>());

        /// <summary>
        /// Only the operator is built into the SQL text; the record type is bound as a parameter.
        /// true selects EntityType = 4 (JobOrderTask) and false selects &lt;&gt; 4. Ties in
        /// CreatedTicks fall back to Id, which is insertion order.
        /// </summary>
        public Task<List<SyncOutboxItem>> GetSyncOutboxPending(bool orderTasks, CancellationToken token = default) =>
            ReadAsync("SyncOutbox", c => c.Query<SyncOutboxItem>(
                $"SELECT * FROM SyncOutbox WHERE SentAt IS NULL AND EntityType {(orderTasks ? "=" : "<>")} ? ORDER BY CreatedTicks, Id",
                (int)RecordType.JobOrderTask), new List<SyncOutboxItem>());

        public Task SaveSyncOutboxItem(SyncOutboxItem item, CancellationToken token = default) =>
            WriteAsync(c =>
            {
                // Id 0 is the default for an unsaved item, so Insert stores it and fills Id from
                // the autoincrement key; any other Id updates that row.
                if (item.Id == 0)
                    c.Insert(item);
                else
                    c.Update(item);
            });

        public async Task<SyncVersionsState> GetSyncVersions(CancellationToken token = default)
        {
            var rows = await ReadAsync("SyncKindVersion", c => c.Table<SyncKindVersion>().ToList(), new List<SyncKindVersion>()).ConfigureAwait(false);
            // The kind checked most recently supplies LastVersionsCheck and LastError for the
            // whole state. With no rows, both are null and Status is empty; Kind is the primary
            // key, so ToDictionary never sees a duplicate.
            var last = rows.OrderByDescending(r => r.CheckedAt).FirstOrDefault();
            return new SyncVersionsState
            {
                Status = rows.ToDictionary(r => r.Kind, r => r.Version),
                LastVersionsCheck = last?.CheckedAt,
                LastError = last?.LastError,
            };
        }

        public Task SetSyncVersion(string kind, string error, CancellationToken token = default) =>
            WriteAsync(c =>
            {
                // Find by primary key gives null for a kind not seen before, so a new row is
                // started with Version 0.
                var row = c.Find<SyncKindVersion>(kind) ?? new SyncKindVersion { Kind = kind };
                row.CheckedAt = DateTime.UtcNow;
                row.LastError = error;
                // A null error means success, and only then does Version change, to the current
                // Unix seconds; on an error it keeps its previous value.
                if (error == null)
                    row.Version = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // Covers both a new row and an existing row, matched by Kind.
                c.InsertOrReplace(row);
            });

        /// <summary>
        /// Uses the same read as IsMigrationDatabaseRequired, so a missing file reports
        /// DbSchemaVersion.
        /// </summary>
        public Task<int> GetDatabaseVersion(CancellationToken token = default) =>
            ReadAsync(null, c => c.ExecuteScalar<int>("PRAGMA user_version;"), DbSchemaVersion);

        public async Task<LocalRooms> GetLocalRooms(CancellationToken token = default)
        {
            var all = await ReadAsync("SaleRoomTable", c => c.Table<SaleRoomTable>().ToList(), new List<SaleRoomTable>()).ConfigureAwait(false);
            // Rooms and tables share one flat table: rows with an empty ParentGuid are rooms, and
            // the other rows are tables.
            var rooms = all.Where(r => string.IsNullOrEmpty(r.ParentGuid)).ToList();
            // Each room gets the rows whose ParentGuid equals its Guid. A table whose parent
            // matches no room is left out of the result.
            foreach (var room in rooms)
                room.Tables = all.Where(t => t.ParentGuid == room.Guid).ToList();
            return new LocalRooms { Rooms = rooms };
        }

        /// <summary>
        /// Missing settings become defaults with every field 0, so GetPollSeconds gives 3 and
        /// GetPushPollSeconds gives 300.
        /// </summary>
        public async Task<HybridOrdersSettings> GetHybridOrdersSettings(CancellationToken token = default) =>
            await ReadAsync("HybridOrdersSettings", c => c.Table<HybridOrdersSettings>().FirstOrDefault(), null).ConfigureAwait(false)
            ?? new HybridOrdersSettings();

        /// <summary>
        /// Matches on Id, so saving with the same Id keeps a single settings row.
        /// </summary>
        public Task SaveHybridOrdersSettings(HybridOrdersSettings settings, CancellationToken token = default) =>
            WriteAsync(c => c.InsertOrReplace(settings));

        public Task SaveUsers(List<User> users, CancellationToken token = default) =>
            WriteAsync(c =>
            {
                // Deleting and inserting share WriteAsync's transaction, so a failed insert
                // restores the old users; an empty list leaves no users.
                c.DeleteAll<User>();
                // runInTransaction false keeps the insert inside the transaction that WriteAsync
                // has already begun.
                c.InsertAll(users, runInTransaction: false);
            });

        public Task SaveOrderStates(List<ArtOrderState> states, CancellationToken token = default) =>
            WriteAsync(c =>
            {
                // Replaces all states in one transaction, the same way as SaveUsers.
                c.DeleteAll<ArtOrderState>();
                c.InsertAll(states, runInTransaction: false);
            });

        public Task SaveOrders(List<ArtOrder> orders, CancellationToken token = default) =>
            WriteAsync(c =>
            {
                // Each order is added or replaced by Guid. Orders that are not in the list remain,
                // unlike in SaveUsers.
                foreach (var order in orders)
                    c.InsertOrReplace(order);
            });

        /// <summary>
        /// nameof gives ArtOrder, which matches the Table name; the Count predicate is run as a SQL
        /// count.
        /// </summary>
        public Task<int> CountOpenOrders()
            => ReadAsync(nameof(ArtOrder), c => c.Table<ArtOrder>().Count(o => !o.IsClosed), 0);

        /// <summary>
        /// The states compare as their stored integer values; the table is checked under its Table
        /// name, PrintQueue.
        /// </summary>
        public Task<List<PrintQueueItem>> GetUnprintedPrintTasks()
            => ReadAsync("PrintQueue", c => c.Table<PrintQueueItem>().Where(p => p.State != PrintQueueState.Done && p.State != PrintQueueState.Cancelled)
                .OrderBy(p => p.CreatedAt).ToList(), new List<PrintQueueItem>());
    }
}
