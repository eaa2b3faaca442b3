using Artemis.Bussiness.Data;
using Artemis.Shared.Data;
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

        private readonly string _databasePath;

        public ArtemisDataProvider(string databasePath)
        {
            _databasePath = databasePath;
        }

        public async Task<bool> IsMigrationDatabaseRequired()
        {
            // No database yet means nothing to migrate.
            if (string.IsNullOrEmpty(_databasePath) || !File.Exists(_databasePath))
                return false;

            var connection = new SQLiteAsyncConnection(_databasePath, SQLiteOpenFlags.ReadOnly);
            try
            {
                var version = await connection.ExecuteScalarAsync<int>("PRAGMA user_version;").ConfigureAwait(false);
                return version < DbSchemaVersion;
            }
            finally
            {
                await connection.CloseAsync().ConfigureAwait(false);
            }
        }

        public async Task<ApplicationSettings> GetApplicationSettings()
        {
            if (string.IsNullOrEmpty(_databasePath) || !File.Exists(_databasePath))
                return new ApplicationSettings();

            var connection = new SQLiteAsyncConnection(_databasePath, SQLiteOpenFlags.ReadOnly);
            try
            {
                var exists = await connection.ExecuteScalarAsync<int>(
                    "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", "ApplicationSettings").ConfigureAwait(false);
                if (exists == 0)
                    return new ApplicationSettings();
                return await connection.Table<ApplicationSettings>().FirstOrDefaultAsync().ConfigureAwait(false) ?? new ApplicationSettings();
            }
            finally
            {
                await connection.CloseAsync().ConfigureAwait(false);
            }
        }

        public Task CloseDatabaseConnections(CancellationToken ct)
        {
            // sqlite-net keeps its async connections in a shared pool; emptying it closes them all.
            SQLiteAsyncConnection.ResetPool();
            return Task.CompletedTask;
        }

        /// <summary>The tables the program writes to.</summary>
        private static readonly Type[] Tables = { typeof(ApplicationSettings), typeof(User),
                typeof(ArtReceipt), typeof(ArtReceiptRecordItem), typeof(ArtOrder), typeof(SyncOutboxItem),
                typeof(SyncKindVersion), typeof(HybridOrdersSettings), typeof(ArtOrderState), typeof(SaleRoomTable) };

        /// <summary>
        /// Opens the database for writing; creates the file and the tables it lacks.
        /// </summary>
        protected async Task<SQLiteAsyncConnection> OpenWritableAsync()
        {
            var connection = new SQLiteAsyncConnection(_databasePath);
            await connection.CreateTablesAsync(CreateFlags.None, Tables).ConfigureAwait(false);
            return connection;
        }

        public async Task<ArtSearchResult<User>> SearchUsers(LoadUsersArgs args, CancellationToken token = default)
        {
            var result = new ArtSearchResult<User>();
            if (string.IsNullOrEmpty(_databasePath) || !File.Exists(_databasePath))
                return result;

            var connection = new SQLiteAsyncConnection(_databasePath, SQLiteOpenFlags.ReadOnly);
            try
            {
                var exists = await connection.ExecuteScalarAsync<int>(
                    "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", "User").ConfigureAwait(false);
                if (exists == 0)
                    return result;
                var users = connection.Table<User>();
                if (args?.ShowOnlyActive == true)
                    users = users.Where(u => u.Active);
                result.Items = await users.OrderBy(u => u.DisplayName).ToListAsync().ConfigureAwait(false);
                return result;
            }
            finally
            {
                await connection.CloseAsync().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Runs a read on its own connection (jobs run in parallel, and a pooled connection closed
        /// by one would fail the other); <paramref name="empty"/> when the file or the table (if
        /// named) is missing.
        /// </summary>
        private Task<T> ReadAsync<T>(string table, Func<SQLiteConnection, T> read, T empty) => Task.Run(() =>
        {
            if (string.IsNullOrEmpty(_databasePath) || !File.Exists(_databasePath))
                return empty;
            using var connection = new SQLiteConnection(_databasePath, SQLiteOpenFlags.ReadOnly) { BusyTimeout = TimeSpan.FromSeconds(10) };
            var exists = table == null || connection.ExecuteScalar<int>(
                "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", table) > 0;
            return exists ? read(connection) : empty;
        });

        /// <summary>
        /// Runs a write in a transaction on its own connection; creates the tables it lacks. The
        /// transaction takes the write lock at once: one that read first could not get it while
        /// another writer waits, and would fail at once.
        /// </summary>
        private Task WriteAsync(Action<SQLiteConnection> write) => Task.Run(() =>
        {
            using var connection = new SQLiteConnection(_databasePath) { BusyTimeout = TimeSpan.FromSeconds(10) };
            connection.CreateTables(CreateFlags.None, Tables);
            connection.Execute("BEGIN IMMEDIATE");
            try
            {
                write(connection);
                connection.Execute("COMMIT");
            }
            catch
            {
                connection.Execute("ROLLBACK");
                throw;
            }
        });

        public Task<List<SyncOutboxPendingCount>> GetSyncOutboxPendingCounts(CancellationToken token = default) =>
            ReadAsync("SyncOutbox", c => c.Query<SyncOutboxPendingCount>(
                "SELECT EntityType, count(*) AS Count, min(CreatedTicks) AS OldestTicks FROM SyncOutbox WHERE SentAt IS NULL GROUP BY EntityType"),
                new List<SyncOutboxPendingCount>());

        public Task<List<SyncOutboxItem>> GetSyncOutboxPending(bool orderTasks, CancellationToken token = default) =>
            ReadAsync("SyncOutbox", c => c.Query<SyncOutboxItem>(
                $"SELECT * FROM SyncOutbox WHERE SentAt IS NULL AND EntityType {(orderTasks ? "=" : "<>")} ? ORDER BY CreatedTicks, Id",
                (int)RecordType.JobOrderTask), new List<SyncOutboxItem>());

        public Task SaveSyncOutboxItem(SyncOutboxItem item, CancellationToken token = default) =>
            WriteAsync(c =>
            {
                if (item.Id == 0)
                    c.Insert(item);
                else
                    c.Update(item);
            });

        public async Task<SyncVersionsState> GetSyncVersions(CancellationToken token = default)
        {
            var rows = await ReadAsync("SyncKindVersion", c => c.Table<SyncKindVersion>().ToList(), new List<SyncKindVersion>()).ConfigureAwait(false);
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
                var row = c.Find<SyncKindVersion>(kind) ?? new SyncKindVersion { Kind = kind };
                row.CheckedAt = DateTime.UtcNow;
                row.LastError = error;
                if (error == null)
                    row.Version = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                c.InsertOrReplace(row);
            });

        public Task<int> GetDatabaseVersion(CancellationToken token = default) =>
            ReadAsync(null, c => c.ExecuteScalar<int>("PRAGMA user_version;"), DbSchemaVersion);

        public async Task<LocalRooms> GetLocalRooms(CancellationToken token = default)
        {
            var all = await ReadAsync("SaleRoomTable", c => c.Table<SaleRoomTable>().ToList(), new List<SaleRoomTable>()).ConfigureAwait(false);
            var rooms = all.Where(r => string.IsNullOrEmpty(r.ParentGuid)).ToList();
            foreach (var room in rooms)
                room.Tables = all.Where(t => t.ParentGuid == room.Guid).ToList();
            return new LocalRooms { Rooms = rooms };
        }

        public async Task<HybridOrdersSettings> GetHybridOrdersSettings(CancellationToken token = default) =>
            await ReadAsync("HybridOrdersSettings", c => c.Table<HybridOrdersSettings>().FirstOrDefault(), null).ConfigureAwait(false)
            ?? new HybridOrdersSettings();

        public Task SaveHybridOrdersSettings(HybridOrdersSettings settings, CancellationToken token = default) =>
            WriteAsync(c => c.InsertOrReplace(settings));

        public Task SaveUsers(List<User> users, CancellationToken token = default) =>
            WriteAsync(c =>
            {
                c.DeleteAll<User>();
                c.InsertAll(users, runInTransaction: false);
            });

        public Task SaveOrderStates(List<ArtOrderState> states, CancellationToken token = default) =>
            WriteAsync(c =>
            {
                c.DeleteAll<ArtOrderState>();
                c.InsertAll(states, runInTransaction: false);
            });

        public Task SaveOrders(List<ArtOrder> orders, CancellationToken token = default) =>
            WriteAsync(c =>
            {
                foreach (var order in orders)
                    c.InsertOrReplace(order);
            });
    }
}
