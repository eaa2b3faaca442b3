using Artemis.App.Helpers;
using Artemis.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Artemis.App.ViewModels.Base;

/// <summary>
/// View model of a page that shows the web part of the program: the address it was opened with
/// (the navigation parameter "navigateUrl").
/// </summary>
public partial class WebViewPageViewModel : BaseViewModel, INavigationHandler
{
    [ObservableProperty]
    private string? _url;

    public void OnNavigatedTo(INavigationParameters parameters)
    {
        if (parameters.TryGetValue<string>("navigateUrl", out var url))
            Url = url;
    }

    public void OnNavigatedFrom(INavigationParameters parameters) { }
    public void OnNavigatingTo(INavigationParameters parameters) { }
    public bool CanNavigate(INavigationParameters parameters) => true;
}
