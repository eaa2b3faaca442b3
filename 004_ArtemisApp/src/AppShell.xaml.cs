using Artemis.App.Helpers;
using Artemis.App.Services;
using Microsoft.Maui.Networking;

namespace Artemis.App;

public partial class AppShell : Shell
{
    /// <summary>Text keys of the menu items' titles, by route.</summary>
    private static readonly Dictionary<string, string> MenuTitleKeys = new()
    {
        ["SetupHomePage"] = "TitleSetupHome",
    };

    public AppShell()
    {
        InitializeComponent();
        Routing.RegisterRoute(nameof(Views.Setup.SetupInitDbWizardPage), typeof(Views.Setup.SetupInitDbWizardPage));
        Routing.RegisterRoute(nameof(Views.Setup.SelectRestaurantPage), typeof(Views.Setup.SelectRestaurantPage));
        // The web part opened over the home page (//HomePage/web-open).
        Routing.RegisterRoute("web-open", typeof(Views.Base.WebViewPage));
        UpdateMenuUI();
    }

    /// <summary>
    /// Sets the menu items' titles in the current language; called again after the language changed.
    /// </summary>
    public void UpdateMenuUI()
    {
        foreach (var content in Items.SelectMany(i => i.Items).SelectMany(s => s.Items))
            if (content.Route != null && MenuTitleKeys.TryGetValue(content.Route, out var key))
                content.Title = Loc.Get(key);
    }

    /// <summary>
    /// Help pages are on the web, so help is offered only while the device is online.
    /// </summary>
    public static bool IsHelpAvailable()
        => Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

    /// <summary>The flyout's sign-out.</summary>
    private async void OnLogoutClicked(object sender, EventArgs e)
        => await AppServices.GetService<IAppSessionService>().LogoutAsync();
}
