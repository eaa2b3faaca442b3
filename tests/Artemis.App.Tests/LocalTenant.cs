/*
 * Builds a local tenant for tests: writes users with hashed passwords and PINs into the given
 * database, then registers the tenant profile and makes it active. Create deletes any existing
 * users first, so a reused database ends with exactly these three, one of them inactive.
 */
using Artemis.Helpers;
using Artemis.Services;
using Artemis.Shared.Data;
using SQLite;

namespace Artemis.App.Tests;

/// <summary>
/// A local tenant as the setup wizard leaves it: its database with users, its profile made active.
/// </summary>
internal static class LocalTenant
{
    public const string Id = "bistro";

    public static TenantProfile Create(string dbPath, ITenantContext tenants)
    {
        var db = new SQLiteConnection(dbPath);
        db.CreateTable<User>();
        db.DeleteAll<User>();
        db.InsertAll(new[]
        {
            NewUser("g-jana", "jana", "Jana Nová", 40, true, "heslo1", "1234"),
            NewUser("g-petr", "petr", "Petr Malý", 10, true, "heslo2", "5678"),
            NewUser("g-old", "old", "Old Gone", 10, false, "heslo3", "1111"),
        });
        db.Close();
        // The profile is registered only after the connection is closed.
        var profile = tenants.AddOrUpdate(new TenantProfile { TenantId = Id, DisplayName = "Bistro U Lípy", Type = TenantType.Local });
        tenants.SetActive(Id);
        return profile;
    }

    static User NewUser(string guid, string login, string name, int personType, bool active, string password, string pin) => new()
    {
        Guid = guid, Login = login, DisplayName = name, PersonType = personType, Active = active,
        PasswordHash = LocalSecretHasher.Hash(password), PinHash = LocalSecretHasher.Hash(pin),
    };
}
