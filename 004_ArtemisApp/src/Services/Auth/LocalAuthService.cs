using Artemis.App.Helpers;
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Helpers;
using Artemis.Shared.Api;
using Artemis.Shared.Data;

namespace Artemis.App.Services.Auth;

/// <summary>
/// Signs users in to a local tenant: the active users and their password and PIN hashes come from
/// the tenant's database, the credentials are kept in the preferences.
/// </summary>
public class LocalAuthService : ILocalAuthService
{
    public async Task<LoginUserCredentials> LoginUser(string login, string password, bool isPin, string tenantId, string deviceId)
    {
        // No login, secret or tenant signs nobody in; the database is not even opened.
        if (string.IsNullOrWhiteSpace(login) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(tenantId))
            return null;

        var dataProvider = new ArtemisDataProvider(Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(tenantId)));
        var users = (await dataProvider.SearchUsers(new LoadUsersArgs { ShowOnlyActive = true }).ConfigureAwait(false)).Items;
        // The login is matched without case, by login name or e-mail.
        var user = users.FirstOrDefault(u => string.Equals(u.Login, login.Trim(), StringComparison.OrdinalIgnoreCase)
            || string.Equals(u.Email, login.Trim(), StringComparison.OrdinalIgnoreCase));
        if (user == null || !LocalSecretHasher.Verify(password, isPin ? user.PinHash : user.PasswordHash))
            return null;

        // A local sign-in gets no credentials from a server; the caller makes local ones.
        return new LoginUserCredentials { User = user };
    }

    public Task SetCredentialsToPreferences(string userGuid, CredentialsTokenBase credentials)
    {
        IdentityStore.Save(userGuid, credentials);
        return Task.CompletedTask;
    }

    public Task<bool> SetUserByLoginUserCredentials(IAuthPerson personService, LoginUserCredentials credentials, bool remember)
    {
        if (personService is not PersonService person || credentials?.UserCredentials == null)
            return Task.FromResult(false);

        person.UserCredentials = credentials.UserCredentials;
        App.LoggedInTenantId = credentials.UserCredentials.AppIdent;
        if (remember)
            Settings.AlwaysLoginUserGuid = credentials.User.Guid;
        return Task.FromResult(true);
    }
}
