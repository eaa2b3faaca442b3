namespace Artemis.App.Services;

/// <summary>
/// Shell navigation that hands parameters to the target page's view model.
/// </summary>
public interface INavigationService
{
    Task NavigateToAsync(string route, INavigationParameters? navParams = null);
    Task NavigateTo<TPage>();
    Task GoBackAsync(INavigationParameters navParams = null);
    INavigationParameters? ConsumeNavigationParameters();
}
