/*
 * Exercises app-wide helpers of the running app through the shared AppFixture: the logging level
 * and the day's log files, the culture switch and its bound texts, the launching of help, mail,
 * phone and map links, and the stored update offer. Each test changes process-wide state (the
 * minimum log level, the cultures, the web core URL, the update record) and puts it back in a
 * finally block. Tests in the app collection run in one process, so anything left changed would
 * reach the next test.
 */
using System.Globalization;
using Artemis.App.Helpers;
using Artemis.App.Properties;
using Artemis.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Artemis.App.Tests;

/// <summary>
/// Logging, culture, links and app update of the running app.
/// </summary>
[Collection("app")]
public class AppHelpersTests(AppFixture app)
{
    /// <summary>
    /// GetRequiredService throws when T is not registered, so a missing registration fails the test
    /// at once.
    /// </summary>
    static T Service<T>() => AppServices.ServiceProvider.GetRequiredService<T>();

    [Fact]
    public void Log_goes_to_the_day_file_at_the_chosen_level()
    {
        // A unique marker, so the asserts match only this run's lines in log files that other
        // tests also write to.
        var id = Guid.NewGuid().ToString("N");
        try
        {
            LogTools.SetLoggingMinimumLevel(LogLevel.Warning);
            LogTools.LogInfo("test", "hidden " + id);
            LogTools.SetLoggingMinimumLevel(LogLevel.Information);
            LogTools.LogInfo("test", "shown " + id);
            // The files are read only after FlushLogs returns, so the line logged at Information
            // level is on disk when the search runs.
            LogTools.FlushLogs();

            // Joins every file whose name starts with today's log_yyyyMMdd prefix, read through
            // SupportLogsSender.ReadShared, into one text.
            var today = string.Concat(Directory.GetFiles(LogTools.LogDir, $"log_{DateTime.Now:yyyyMMdd}*.log").Select(SupportLogsSender.ReadShared));
            Assert.Contains("shown " + id, today);
            Assert.DoesNotContain("hidden " + id, today);
        }
        finally
        {
            LogTools.SetLoggingMinimumLevel(LogLevel.Information);
        }
    }

    [Fact]
    public async Task Culture_switch_refreshes_bound_texts_on_the_main_thread()
    {
        var culture = Service<ICultureTool>();
        var original = CultureInfo.CurrentUICulture;
        // The label is made and bound on the UI thread through app.Ui; its Text binds to the
        // translation of SupportLogsTitle.
        var label = app.Ui(() =>
        {
            var l = new Label();
            l.SetBinding(Label.TextProperty, new TranslateExtension { Key = "SupportLogsTitle" }.ProvideValue(null));
            return l;
        });
        var refreshed = 0;
        // Only PropertyChanged events raised on the main thread are counted, so the wait below
        // proves that the culture switch refreshes the proxy on that thread.
        LocProxy.For("SupportLogsTitle").PropertyChanged += (_, _) => { if (MainThread.IsMainThread) refreshed++; };
        try
        {
            Assert.Equal("Send logs", app.Ui(() => label.Text));
            Assert.True(culture.SetCultureInfo("cs"));

            Assert.True(await AppFixture.WaitUntil(() => refreshed > 0));
            Assert.Equal("cs-CZ", AppResources.Culture.Name);
            Assert.Equal("cs-CZ", CultureInfo.DefaultThreadCurrentUICulture.Name);
            Assert.Equal("Send logs", app.Ui(() => label.Text));
            // An unknown culture name makes SetCultureInfo return false and leaves the resource
            // culture at cs-CZ.
            Assert.False(culture.SetCultureInfo("no culture!"));
            Assert.Equal("cs-CZ", AppResources.Culture.Name);
        }
        finally
        {
            // Puts back the original UI culture and clears the thread defaults and the resource
            // culture that the switch set, which would otherwise carry over to later tests.
            Loc.SetCulture(original.Name);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
            AppResources.Culture = null;
        }
    }

    [Fact]
    public async Task Each_link_kind_reaches_the_heads_launchers()
    {
        var webCore = Settings.WebCoreURL;
        // A fixed web core URL makes the help link's text predictable; the old value is restored
        // in finally.
        Settings.WebCoreURL = "https://web.test";
        try
        {
            // The launchers report each launch as a console line such as "[phone] would dial"; the
            // capture collects those lines for the asserts below.
            using var console = new ConsoleCapture();
            // The help command of a view model whose help key comes from HelpKeys.ForSlug for
            // setup-backup. The expected browser line shows that key in a go link under the web
            // core URL, followed by aver.
            await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)new HelpViewModel().HelpCommand).ExecuteAsync(null);
            Assert.True(await WebUrl.OpenIfUriIsMailtoOrPhoneNumber(new Uri("mailto:info@shop.test?subject=Order%2012&body=Hello")));
            Assert.True(await WebUrl.OpenIfUriIsMailtoOrPhoneNumber(new Uri("tel:+421900123456")));
            // gps links become map launches: the coordinates alone, the coordinates with the name
            // in quotes, or, for 0,0 with thoroughfare and locality, the address "Main 1, Town".
            Assert.True(await WebUrl.OpenIfUriIsMailtoOrPhoneNumber(new Uri("gps:48.1486,17.1077?name=Shop")));
            Assert.True(await WebUrl.OpenIfUriIsMailtoOrPhoneNumber(new Uri("gps:48.1486,17.1077")));
            Assert.True(await WebUrl.OpenIfUriIsMailtoOrPhoneNumber(new Uri("gps:0,0?thoroughfare=Main%201&locality=Town")));
            // An https link is not mailto, tel or gps, so the call returns false.
            Assert.False(await WebUrl.OpenIfUriIsMailtoOrPhoneNumber(new Uri("https://web.test")));

            // The test waits for the email line before reading the console text, since the launch
            // lines need not be written by the time the calls return.
            Assert.True(await AppFixture.WaitUntil(() => console.Text.Contains("[email]")));
            Assert.Contains("[browser] would open https://web.test/go?key=pokladna2.setup-backup&aver=", console.Text);
            Assert.Contains("[email] would compose to info@shop.test subject \"Order 12\"", console.Text);
            Assert.Contains("[phone] would dial +421900123456", console.Text);
            Assert.Contains("[map] would open 48.1486,17.1077 \"Shop\"", console.Text);
            // Environment.NewLine right after the coordinates checks that a gps link without a
            // name prints nothing after them.
            Assert.Contains("[map] would open 48.1486,17.1077" + Environment.NewLine, console.Text);
            Assert.Contains("[map] would open Main 1, Town", console.Text);
        }
        finally
        {
            Settings.WebCoreURL = webCore;
        }
    }

    sealed class HelpViewModel : BaseViewModel
    {
        public override string HelpKeyRef => HelpKeys.ForSlug("setup-backup");
    }

    [Fact]
    public void Update_is_offered_until_postponed_and_cleared_once_installed()
    {
        try
        {
            // A stored 99.0.0 counts as available and is offered. After Postpone the same version
            // is no longer offered, but storing 99.0.1 offers it again.
            AppUpdateState.Store("99.0.0", "https://web.test/releases", "https://web.test/app.msix");
            Assert.True(AppUpdateState.IsAvailable);
            Assert.True(AppUpdateState.ShouldPrompt);
            AppUpdateState.Postpone();
            Assert.False(AppUpdateState.ShouldPrompt);
            AppUpdateState.Store("99.0.1", "https://web.test/releases", "https://web.test/app.msix");
            Assert.True(AppUpdateState.ShouldPrompt);

            // After storing 0.0.1 with empty links, CleanupIfInstalled empties the stored version,
            // as the assert expects.
            AppUpdateState.Store("0.0.1", "", "");
            AppUpdateState.CleanupIfInstalled();
            Assert.Equal(string.Empty, AppUpdateState.Version);
        }
        finally
        {
            // Clears the stored update state even when an assert fails, so no offer is left for
            // later tests.
            AppUpdateState.Clear();
        }
    }
}
