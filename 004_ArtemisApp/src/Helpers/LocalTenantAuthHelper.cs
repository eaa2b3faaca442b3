/*
 * Signs a user in to a local tenant by logging in through the auth service, storing credentials
 * and setting the current user, then records the login on the tenant profile and settings.
 */
using Artemis.Shared.Api;
using Artemis.Shared.Data;
using Artemis.Services;
using System.Threading.Tasks;

namespace Artemis.App.Helpers;

public static class LocalTenantAuthHelper
{
  public static CredentialsTokenBase CreateLocalCredentials(string userGuid, string tenantId)
    => Artemis.Helpers.LocalTenantCredentialsHelper.CreateLocalCredentials(userGuid, tenantId);

  public static async Task<bool> SignInToLocalTenantAsync(Artemis.Shared.Api.ILocalAuthService authService,
    Artemis.Shared.Api.IAuthPerson personService, ITenantContext tenantContext, string login, string password,
    TenantProfile profile, bool isPin = false)
  {
    LoginUserCredentials? userLoginCredential = await authService.LoginUser(login, password, isPin, profile.TenantId, Settings.DeviceID).ConfigureAwait(false);
    // A missing result, user or user guid means a failed login, and nothing has been stored yet.
    if (userLoginCredential?.User?.Guid == null)
    {
      return false;
    }

    // Locally built credentials are used only when the login returned none, so preferences always
    // receive a value.
    userLoginCredential.UserCredentials ??= CreateLocalCredentials(userLoginCredential.User.Guid, profile.TenantId);
    await authService.SetCredentialsToPreferences(userLoginCredential.User.Guid, userLoginCredential.UserCredentials).ConfigureAwait(false);
    if (!await authService.SetUserByLoginUserCredentials(personService, userLoginCredential, true).ConfigureAwait(false))
    {
      return false;
    }

    // Profile and settings change only after the user is set; if setting the user returns false,
    // the stored credentials remain but these stay unchanged.
    Settings.LoginFormName = login;
    profile.LastUserGuid = userLoginCredential.User.Guid;
    profile.LastUserLogin = login;
    tenantContext?.AddOrUpdate(profile);
    Settings.ActiveTenantSubdomain = profile.Subdomain ?? string.Empty;
    Settings.ActiveTenantLastUserLogin = profile.LastUserLogin;
    return true;
  }
}
