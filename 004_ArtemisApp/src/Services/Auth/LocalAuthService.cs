using Artemis.App.Helpers;
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Helpers;
using Artemis.Shared.Api;
using Artemis.Services;
using Artemis.Shared.Data;
using Callisto.Api.Core;

namespace Artemis.App.Services.Auth;

/// <summary>
/// Signs users in to a tenant: the active users and their password and PIN hashes come from the
/// tenant's database (a cloud company's secrets are checked by the cloud), the credentials are kept
/// in the preferences.
/// </summary>
public class LocalAuthService : ILocalAuthService
{
    private readonly ITenantContext _tenantContext;

    public LocalAuthService(ITenantContext tenantContext)
    {
        _tenantContext = tenantContext;
    }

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
        if (user == null)
            return null;
        // A cloud company's users come from the users reload with no hashes: the cloud checks the
        // secret, and its token is the user's credentials.
        if (_tenantContext.Tenants.FirstOrDefault(t => t.TenantId == tenantId)?.Type == TenantType.Cloud)
        {
            var api = new ApiRequest(Settings.ServiceURL, tenantId, deviceId);
            var token = (isPin ? await api.GetAccessTokenPinAsync(password).ConfigureAwait(false)
                : await api.GetAccessTokenAsync(login.Trim(), password).ConfigureAwait(false)).Response;
            // The PIN grant names no user: a token issued to another user than the chosen one signs nobody in.
            return string.IsNullOrEmpty(token?.AccessToken) || !string.Equals(token.Guid, user.Guid, StringComparison.OrdinalIgnoreCase) ? null : new LoginUserCredentials
            {
                User = user,
                UserCredentials = new CredentialsTokenBase { Guid = user.Guid, AppIdent = tenantId, AccessToken = token.AccessToken, RefreshToken = token.RefreshToken, TokenExpiration = token.TokenExpiration },
            };
        }
        if (!LocalSecretHasher.Verify(password, isPin ? user.PinHash : user.PasswordHash))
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
