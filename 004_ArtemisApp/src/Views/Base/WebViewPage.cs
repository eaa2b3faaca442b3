using Artemis.App.Helpers;
using Artemis.App.ViewModels.Base;

namespace Artemis.App.Views.Base;

/// <summary>
/// A page that shows a web address in a <see cref="WebViewHybrid"/>.
/// </summary>
public class WebViewPage : BaseContentPage
{
    private readonly WebViewHybrid _browser = new();

    public WebViewPage()
    {
        _browser.ViewPage = this;
        BindingContext = new WebViewPageViewModel();
        _browser.SetBinding(WebView.SourceProperty, nameof(WebViewPageViewModel.Url));
        Content = _browser;
    }

    /// <summary>The last load failed for lack of a connection.</summary>
    public bool IsOffline { get; set; }

    public void ReloadBrowser() => _browser.Reload();

    /// <summary>Leaves the page: back, or to the sign-in page when the user logs out.</summary>
    public void CloseView(bool logout)
        => _ = NavigationService?.NavigateToAsync(logout ? "//SignInPage" : "..");
}
