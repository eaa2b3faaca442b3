using Artemis.App.Helpers;
using Artemis.App.Services;
using Microsoft.Maui.Networking;

namespace Artemis.App;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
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
