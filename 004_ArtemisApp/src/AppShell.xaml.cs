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
}
