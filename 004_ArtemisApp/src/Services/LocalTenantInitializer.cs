using Artemis.App.Helpers;
using Artemis.Data;
using Artemis.Helpers;
using Artemis.Services;
using Artemis.Shared.Data;
using SQLite;

namespace Artemis.App.Services;

/// <summary>
/// Creates a local (offline) tenant on this device: its SQLite database with the venue's settings
/// and the admin user, and its profile in the tenant registry, where it becomes the active tenant.
/// The tenant id is also the tenant's app ident, which names its database file.
/// </summary>
public class LocalTenantInitializer : ILocalTenantInitializer
{
    /// <summary>Role of the wizard's admin: above every role of the venue's staff (the editor is 30).</summary>
    public const int AdminPersonType = 100;

    private readonly ITenantContext _tenantContext;

    public LocalTenantInitializer(ITenantContext tenantContext)
    {
        _tenantContext = tenantContext;
    }

    public async Task<TenantProfile> CreateLocalTenantAsync(LocalTenantCreateOptions options, CancellationToken token = default)
    {
        var tenantId = "local-" + Guid.NewGuid().ToString("N")[..12];
        var connection = new SQLiteAsyncConnection(GetDbPath(tenantId));
        try
        {
            await connection.CreateTableAsync<ApplicationSettings>().ConfigureAwait(false);
            await connection.CreateTableAsync<User>().ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            await connection.RunInTransactionAsync(db =>
            {
                db.Insert(new ApplicationSettings { Id = 1, IsRestaurant = options.VenueKind == TenantVenueKind.Restaurant });
                db.Insert(new User
                {
                    Guid = Guid.NewGuid().ToString(),
                    Login = options.AdminLogin,
                    DisplayName = options.AdminLogin,
                    PersonType = AdminPersonType,
                    Active = true,
                    PasswordHash = LocalSecretHasher.Hash(options.AdminPassword),
                    PinHash = string.IsNullOrEmpty(options.AdminPin) ? null : LocalSecretHasher.Hash(options.AdminPin),
                });
                db.Execute($"PRAGMA user_version = {ArtemisDataProvider.DbSchemaVersion}");
            }).ConfigureAwait(false);
        }
        finally
        {
            await connection.CloseAsync().ConfigureAwait(false);
        }

        var profile = _tenantContext.AddOrUpdate(new TenantProfile
        {
            TenantId = tenantId,
            DisplayName = options.DisplayName,
            Type = TenantType.Local,
            VenueKind = options.VenueKind,
        });
        _tenantContext.SetActive(tenantId);
        Settings.AppIdent = tenantId;
        return profile;
    }

    public async Task<bool> DeleteTenantAsync(string tenantId, CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(tenantId))
            return false;

        var dbPath = GetDbPath(tenantId);
        if (File.Exists(dbPath))
            File.Delete(dbPath);

        var removed = _tenantContext.Remove(tenantId);
        if (string.Equals(Settings.AppIdent, tenantId, StringComparison.InvariantCultureIgnoreCase))
            Settings.AppIdent = string.Empty;
        return removed;
    }

    private static string GetDbPath(string tenantId) => Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(tenantId));
}
