using Artemis.App.Helpers;

namespace Artemis.App.Views.Base;

/// <summary>
/// Page that shows the web in a <see cref="WebViewHybrid"/>; the web view reloads and closes it.
/// </summary>
public class WebViewPage : BaseContentPage
{
    private readonly WebViewHybrid _browser = new();

    public WebViewPage()
    {
        _browser.ViewPage = this;
        Content = _browser;
    }

    /// <summary>The web could not be reached when last loaded.</summary>
    public bool IsOffline { get; set; }

    public void ReloadBrowser() => _browser.Reload();

    /// <summary>Goes back; the page below learns through the "logout" parameter whether to sign out.</summary>
    public void CloseView(bool logout) => NavigationService?.GoBackAsync(new NavigationParameters { { "logout", logout } });
}
