namespace Artemis.App.Services;

/// <summary>
/// Navigation for the app's web (Razor) part: routes of the app, the menu, web addresses to open
/// and the cloud web opened with the user's sign-in.
/// </summary>
public interface INavigationAppService
{
    Task NavigateToAsync(string route, IDictionary<string, object>? navParams = null);
    void OpenMenuApp();
    void CloseMenuApp();
    event Action<string>? NavigateRequested;
    void Navigate(string uri);
    string? ConsumePendingNavigate();
    Task OpenCloudWebAsync(string webRoute);
}
