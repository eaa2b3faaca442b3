namespace Artemis.App.Services;

/// <summary>
/// A view model that takes part in the page's navigation events.
/// </summary>
public interface INavigationHandler
{
    void OnNavigatedTo(INavigationParameters parameters);
    void OnNavigatedFrom(INavigationParameters parameters);
    void OnNavigatingTo(INavigationParameters parameters);
    bool CanNavigate(INavigationParameters parameters);
}
