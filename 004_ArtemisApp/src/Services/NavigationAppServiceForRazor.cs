/*
 * Adapts navigation for Razor-hosted UI onto the shell-based INavigationService. Plain
 * dictionaries become NavigationParameters, the shell flyout menu is opened and closed, and a
 * requested URL is both raised as an event and held until consumed. OpenCloudWebAsync builds a
 * signed-in web address from the current user's access token and passes it to the web-open page as
 * navigation parameters.
 */
namespace Artemis.App.Services;

using System;
using System.Threading.Tasks;
using Artemis.App;
using Artemis.App.Helpers;
using Artemis.Identity;
using Artemis.Services;
using Artemis.Shared.Api;

public class NavigationAppServiceForRazor : INavigationAppService
{
    private readonly INavigationService _navigationService;
    private readonly IPersonService _personService;
    private string? _pendingNavigateUrl;

    public NavigationAppServiceForRazor(INavigationService navigationService, IPersonService personService)
    {
        this._navigationService = navigationService;
        this._personService = personService;
    }

    public Task NavigateToAsync(string route, IDictionary<string, object>? navParams = null)
    {
        if (navParams == null)
        {
            return this._navigationService.NavigateToAsync(route);
        }
        return this._navigationService.NavigateToAsync(route, new NavigationParameters(navParams));
    }

    public void OpenMenuApp() => Shell.Current.FlyoutIsPresented = true;

    public void CloseMenuApp() => Shell.Current.FlyoutIsPresented = false;

    public event Action<string>? NavigateRequested;

    /// <summary>
    /// The URL is stored before the event fires, so a component that subscribes later can still
    /// fetch it through ConsumePendingNavigate. Only the latest URL is kept, and reading it clears
    /// it.
    /// </summary>
    public void Navigate(string uri)
    {
        this._pendingNavigateUrl = uri;
        this.NavigateRequested?.Invoke(uri);
    }

    public string? ConsumePendingNavigate()
    {
        var url = this._pendingNavigateUrl;
        this._pendingNavigateUrl = null;
        return url;
    }

    public Task OpenCloudWebAsync(string webRoute)
    {
        if (string.IsNullOrWhiteSpace(webRoute))
        {
            return Task.CompletedTask;
        }
        var userAccess = ((IAuthPerson)this._personService)?.UserCredentials?.AccessToken;
        // Without a route or an access token, nothing is opened and the task completes at once.
        if (string.IsNullOrWhiteSpace(userAccess))
        {
            return Task.CompletedTask;
        }

        var parts = WebUrl.GetOpenAppUrlPath(userAccess);
        var urlQuery = $"{WebUrl.GetWebBaseUrl()}{parts}";
        // The return route and menu flag are escaped and appended after the open-app path,
        // followed by whatever WebUrl.GetParams adds.
        urlQuery += $"&ReturnUrl={Uri.EscapeDataString(webRoute)}";
        urlQuery += $"&myMenu={Uri.EscapeDataString("true")}";
        urlQuery += WebUrl.GetParams();
        var parameters = new NavigationParameters
        {
            { "command", NavigationCommand.Navigate },
            { "navigateUrl", urlQuery}
        };
        return this._navigationService.NavigateToAsync("//HomePage/web-open", parameters);
    }
}
