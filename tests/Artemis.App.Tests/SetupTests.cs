/*
 * Checks the setup page's LAN discovery of a Sarah server. The test opens the page through a head
 * command, takes its view model, starts discovery with a tap and polls the view model's server
 * list on the UI thread. It then disposes the server and raises the window's Resumed event, so the
 * next search finds nothing and the row is marked unreachable.
 */
using Artemis.App.Helpers;
using Artemis.App.Properties;
using Artemis.App.ViewModels.Setup;
using Artemis.App.Views.Setup;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Stubs.Sarah;

namespace Artemis.App.Tests;

/// <summary>
/// The setup page (Sarah server LAN discovery), driven by head commands.
/// </summary>
[Collection("app")]
public class SetupTests(AppFixture app)
{
    SetupHomePageViewModel OpenSetupPage()
    {
        app.Command("go //SetupHomePage");
        // The Shell's current item chain ends at the shell content, and GetOrCreateContent returns
        // the page shown, so the view model read from it is the one the tap acts on.
        var page = app.Ui(() => ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent());
        return Assert.IsType<SetupHomePageViewModel>(Assert.IsType<SetupHomePage>(page).BindingContext);
    }

    [Fact]
    public async Task Lan_discovery_finds_the_Sarah_server_and_marks_it_unreachable_after_resume()
    {
        var sarah = new SarahStandIn("Bar", 0, new Dictionary<string, string> { ["P1"] = Path.GetTempPath() });
        // The port setting must point at this server before the tap, or the search would not reach
        // it.
        Settings.SarahLanDiscoveryPort = sarah.Port;
        try
        {
            var vm = OpenSetupPage();
            app.Command("tap LanDiscovery");

            Assert.True(await AppFixture.WaitUntil(() => app.Ui(() => vm.LanServers.Count) == 1));
            var row = app.Ui(() => vm.LanServers[0]);
            Assert.Equal("127.0.0.1:" + sarah.Port, row.HostText);
            Assert.Equal("P1", row.CodesText);
            Assert.False(row.IsUnreachable);

            // The app's resume asks Sarah for a new search; the server is gone by then.
            sarah.Dispose();
            app.Ui(() => { ((IWindow)Application.Current.Windows[0]).Resumed(); return 0; });

            Assert.True(await AppFixture.WaitUntil(() => app.Ui(() => vm.LanServers.Count == 1 && vm.LanServers[0].IsUnreachable)));
            // Only the resource text before its first placeholder brace is compared, because the
            // part filled in after it varies.
            Assert.StartsWith(AppResources.SetupSarahLanServerUnreachableSince.Split('{')[0], app.Ui(() => vm.LanServers[0].UpdatedText));
        }
        finally
        {
            sarah.Dispose();
            app.Command("go //SetupHomePage");
            // Discovery is a toggle, so it is tapped again only while it is on; the final wait
            // confirms it ended off.
            if (Settings.SarahLanDiscovery)
                app.Command("tap LanDiscovery");
            Settings.SarahLanDiscoveryPort = 21209;
        }
        Assert.True(await AppFixture.WaitUntil(() => !Settings.SarahLanDiscovery));
    }
}
