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

        /// <summary>
        /// Opens the database for writing; creates the file and the tables it lacks.
        /// </summary>
        protected async Task<SQLiteAsyncConnection> OpenWritableAsync()
        {
            var connection = new SQLiteAsyncConnection(_databasePath);
            await connection.CreateTablesAsync(CreateFlags.None, typeof(ApplicationSettings), typeof(User),
                typeof(ArtReceipt), typeof(ArtReceiptRecordItem), typeof(ArtOrder), typeof(SyncOutboxItem), typeof(PrintQueueItem)).ConfigureAwait(false);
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

        public Task<List<ArtReceipt>> GetReceiptsSince(DateTime from)
            => ReadAsync<ArtReceipt>(nameof(ArtReceipt), t => t.Where(r => r.CreateDate >= from));

        public async Task<int> CountOpenOrders()
            => (await ReadAsync<ArtOrder>(nameof(ArtOrder), t => t.Where(o => !o.IsClosed)).ConfigureAwait(false)).Count;

        public Task<List<PrintQueueItem>> GetUnprintedPrintTasks()
            => ReadAsync<PrintQueueItem>("PrintQueue", t => t.Where(p => p.State != PrintQueueState.Done && p.State != PrintQueueState.Cancelled).OrderBy(p => p.CreatedAt));

        /// <summary>
        /// The rows of <paramref name="table"/> the query picks; none when the database or the table
        /// does not exist yet. A connection of its own (not the shared pool of the async ones), so
        /// reads running side by side do not close each other's connection.
        /// </summary>
        private Task<List<T>> ReadAsync<T>(string table, Func<TableQuery<T>, TableQuery<T>> query) where T : new()
            => Task.Run(() =>
            {
                if (string.IsNullOrEmpty(_databasePath) || !File.Exists(_databasePath))
                    return new List<T>();

                using var connection = new SQLiteConnection(_databasePath, SQLiteOpenFlags.ReadOnly);
                var exists = connection.ExecuteScalar<int>(
                    "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", table);
                return exists == 0 ? new List<T>() : query(connection.Table<T>()).ToList();
            });
    }
}
