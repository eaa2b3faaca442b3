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
                typeof(ArtReceipt), typeof(ArtReceiptRecordItem), typeof(ArtOrder), typeof(SyncOutboxItem),
                typeof(GlobalSettingsRow), typeof(ArtIntervalReport), typeof(ArtPluReport), typeof(ArtPluReportItem), typeof(EmailOutboxItem)).ConfigureAwait(false);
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

        public async Task<GlobalSettingsRow> GetGlobalSettings(CancellationToken token = default)
        {
            var row = await ReadAsync("GlobalSettings", c => c.Table<GlobalSettingsRow>().FirstOrDefaultAsync(), null).ConfigureAwait(false);
            if (row != null)
                row.RawSettings = string.IsNullOrEmpty(row.Json) ? new GlobalSettings() : JsonConvert.DeserializeObject<GlobalSettings>(row.Json);
            return row;
        }

        public Task<ArtPluReport> GetLastPluReport(CancellationToken token = default)
            => ReadAsync("ArtPluReport", c => c.Table<ArtPluReport>().OrderByDescending(r => r.CreateDate).FirstOrDefaultAsync(), null);

        public Task<List<int>> GetIntervalReportPeriods(CancellationToken token = default)
            => ReadAsync("ArtIntervalReport", c => c.QueryScalarsAsync<int>("SELECT Period FROM ArtIntervalReport"), new List<int>());

        public Task<List<ArtReceipt>> GetReceipts(DateTime from, DateTime to, CancellationToken token = default)
            => ReadAsync("ArtReceipt", c => c.Table<ArtReceipt>().Where(r => r.CreateDate >= from && r.CreateDate < to).ToListAsync(), new List<ArtReceipt>());

        public Task<List<ArtReceiptRecordItem>> GetReceiptItems(DateTime from, DateTime to, CancellationToken token = default)
            => ReadAsync("ArtReceiptRecordItem", c => c.QueryAsync<ArtReceiptRecordItem>(
                "SELECT i.* FROM ArtReceiptRecordItem i JOIN ArtReceipt r ON r.Guid = i.ReceiptGuid WHERE r.CreateDate >= ? AND r.CreateDate < ?", from, to),
                new List<ArtReceiptRecordItem>());

        public async Task InsertRows(IEnumerable<object> rows, CancellationToken token = default)
        {
            var connection = await OpenWritableAsync().ConfigureAwait(false);
            try
            {
                await connection.RunInTransactionAsync(db =>
                {
                    foreach (var row in rows)
                        db.Insert(row);
                }).ConfigureAwait(false);
            }
            finally
            {
                await connection.CloseAsync().ConfigureAwait(false);
            }
        }

        public async Task UpdateRow(object row, CancellationToken token = default)
        {
            var connection = await OpenWritableAsync().ConfigureAwait(false);
            try
            {
                await connection.UpdateAsync(row).ConfigureAwait(false);
            }
            finally
            {
                await connection.CloseAsync().ConfigureAwait(false);
            }
        }

        public Task<List<EmailOutboxItem>> GetPendingEmails(string[] kinds, int max, CancellationToken token = default)
        {
            // A list, not the array: the array's Contains would bind to a span, which sqlite-net can't translate.
            var kindList = kinds.ToList();
            return ReadAsync("EmailOutbox", c => c.Table<EmailOutboxItem>().Where(e => e.SentAt == null && kindList.Contains(e.Kind))
                .OrderBy(e => e.Id).Take(max).ToListAsync(), new List<EmailOutboxItem>());
        }

        /// <summary>
        /// Reads with <paramref name="read"/>; <paramref name="none"/> when the database or its table
        /// <paramref name="table"/> does not exist yet.
        /// </summary>
        private async Task<T> ReadAsync<T>(string table, Func<SQLiteAsyncConnection, Task<T>> read, T none)
        {
            if (string.IsNullOrEmpty(_databasePath) || !File.Exists(_databasePath))
                return none;

            var connection = new SQLiteAsyncConnection(_databasePath, SQLiteOpenFlags.ReadOnly);
            try
            {
                var exists = await connection.ExecuteScalarAsync<int>(
                    "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", table).ConfigureAwait(false);
                return exists == 0 ? none : await read(connection).ConfigureAwait(false);
            }
            finally
            {
                await connection.CloseAsync().ConfigureAwait(false);
            }
        }
    }
}
