using Artemis.App.Helpers;
using Artemis.Data;
using Artemis.Helpers;
using Artemis.Services;
using Artemis.Shared.Data;
using SQLite;

namespace Artemis.App.Services;

/// <summary>
/// Creates a local (offline) tenant on this device: its SQLite database with the venue's settings
/// and company, the admin user and the sample data asked for, and its profile in the tenant
/// registry, where it becomes the active tenant.
/// The tenant id is also the tenant's app ident, which names its database file.
/// </summary>
public class LocalTenantInitializer : ILocalTenantInitializer
{
    /// <summary>Role of the wizard's admin: above every role of the venue's staff (the editor is 30).</summary>
    public const int AdminPersonType = 100;

    /// <summary>Sample categories with the names of their sample goods.</summary>
    private static readonly (string Category, string[] Goods)[] SampleGoods =
    {
        ("Drinks", new[] { "Espresso", "Tea", "Mineral water" }),
        ("Food", new[] { "Soup of the day", "Sandwich" }),
    };

    /// <summary>Sample rooms of a restaurant with their number of tables.</summary>
    private static readonly (string Room, int Tables)[] SampleRooms = { ("Hall", 4), ("Terrace", 2) };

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
            await connection.CreateTablesAsync(CreateFlags.None, typeof(ApplicationSettings), typeof(User),
                typeof(GoodsCategory), typeof(GoodsItem), typeof(SaleRoomTable)).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            await connection.RunInTransactionAsync(db =>
            {
                db.Insert(new ApplicationSettings
                {
                    Id = 1,
                    IsRestaurant = options.VenueKind == TenantVenueKind.Restaurant,
                    CompanyName = options.CompanyName,
                    Ico = options.Ico,
                    Dic = options.Dic,
                    IcDph = options.IcDph,
                    IsVatPayer = options.IsVatPayer,
                    Legislative = options.Legislative,
                    Street = options.Street,
                    City = options.City,
                    Psc = options.Psc,
                    State = options.State,
                });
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
                if (options.CreateSampleCategories)
                    InsertSampleGoods(db, options.CreateSampleGoods);
                if (options.CreateSampleRooms && options.VenueKind == TenantVenueKind.Restaurant)
                    InsertSampleRooms(db);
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

    /// <summary>The sample categories, and their goods when asked: goods come only with categories.</summary>
    private static void InsertSampleGoods(SQLiteConnection db, bool withGoods)
    {
        foreach (var (category, goods) in SampleGoods)
        {
            var categoryGuid = Guid.NewGuid().ToString();
            db.Insert(new GoodsCategory { Guid = categoryGuid, Name = category });
            if (withGoods)
                foreach (var name in goods)
                    db.Insert(new GoodsItem { Guid = Guid.NewGuid().ToString(), PLUName = name, CategoryGuid = categoryGuid });
        }
    }

    /// <summary>The sample rooms and their tables; a table's group is its number.</summary>
    private static void InsertSampleRooms(SQLiteConnection db)
    {
        var tableNo = 0;
        foreach (var (room, tables) in SampleRooms)
        {
            var roomGuid = Guid.NewGuid().ToString();
            db.Insert(new SaleRoomTable { Guid = roomGuid, Name = room });
            for (var i = 0; i < tables; i++)
            {
                tableNo++;
                db.Insert(new SaleRoomTable { Guid = Guid.NewGuid().ToString(), ParentGuid = roomGuid, Name = $"Table {tableNo}", GroupId = tableNo });
            }
        }
    }

    private static string GetDbPath(string tenantId) => Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(tenantId));
}
