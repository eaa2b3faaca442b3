/*
 * Signs the user out by asking the API to end the session, then clears the always-login user, the
 * active tenant's screen lock, the stored user and the logged-in tenant id. Finally it navigates
 * to the sign-in page and closes the flyout; the local reset happens whatever the API call
 * returns.
 */
using System.Diagnostics;
using Artemis.Identity;
using Artemis.Services;

namespace Artemis.App.Services;

public class AppSessionService : IAppSessionService
{
    private readonly IPersonService _personService;
    private readonly INavigationService _navigationService;

    public AppSessionService(IPersonService personService, INavigationService navigationService)
    {
        _personService = personService ?? throw new ArgumentNullException(nameof(personService));
        _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
    }

    public async Task LogoutAsync()
    {
        // An API failure is only traced, so the local sign-out and navigation still run when
        // offline or the server rejects the call.
        try
        {
            await App.ApiService.LogoutUserAsync();
        }
        catch (Exception e)
        {
            Trace.WriteLine(e);
        }

        Settings.AlwaysLoginUserGuid = string.Empty;
        Settings.ClearActiveTenantScreenLock();
        _personService.ClearUser();
        App.LoggedInTenantId = null;

        var parameters = new NavigationParameters { { "command", NavigationCommand.Navigate } };
        await _navigationService.NavigateToAsync("//SignInPage", parameters);

        // Shell.Current can be null, so the flyout is closed only when a shell exists.
        if (Shell.Current != null)
            Shell.Current.FlyoutIsPresented = false;
    }
}
