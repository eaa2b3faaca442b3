/*
 * Drives the home page through the app's test head after a PIN sign-in to a freshly built local
 * tenant whose database holds today's receipts, orders and print tasks. InitializeAsync recreates
 * and seeds the tenant database, types the sign-in on the sign-in page and waits for the home page
 * and its user. DisposeAsync closes modals, returns to sign-in, clears the user, removes the
 * tenant, its pooled connections and its file, and resets every setting the tests touch. The Page,
 * Vm, Named and Location helpers read through _app.Ui, so MAUI elements are only touched on the UI
 * thread.
 */
using Artemis.App.Components;
using Artemis.App.Helpers;
using Artemis.App.ModelsMessages;
using Artemis.App.ViewModels;
using Artemis.App.ViewModels.Setup;
using Artemis.App.Views;
using Artemis.App.ViewModels.Base;
using Artemis.App.Views.Base;
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Identity;
using Artemis.Services;
using Artemis.Shared.Api;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Quartz;
using SQLite;
using Stubs.Sarah;

namespace Artemis.App.Tests;

/// <summary>
/// The home page after a PIN sign-in on a local tenant with today's sales in its database.
/// </summary>
[Collection("app")]
public sealed class HomePageTests : IAsyncLifetime
{
    /// <summary>
    /// Preference keys the tests may change; DisposeAsync removes each so later tests read
    /// defaults.
    /// </summary>
    static readonly string[] TouchedSettings = { "AppIdent", "HomeStatsCollapsed", "WebCoreURL", "SarahUrlEndpoint", "LocalBackupAutoEnabled",
        "LocalBackupMode", "LocalBackupFolder", "LastBackupAt", "LastBackupAttemptAt", "LastBackupSucceeded", "LastBackupAttemptMode", "LastBackupErrorKind" };

    readonly AppFixture _app;
    readonly ITenantContext _tenants = AppServices.GetService<ITenantContext>();
    /// <summary>
    /// The local tenant's data database, named from the tenant id.
    /// </summary>
    static string DbPath => Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(LocalTenant.Id));

    public HomePageTests(AppFixture app) => _app = app;

    public async Task InitializeAsync()
    {
        Assert.True(await AppFixture.WaitUntil(() => App.Services.SyncJobServiceState() == ServiceStateEnum.Started));
        // Deleting first gives every test the same seed, whatever a failed earlier run left
        // behind.
        File.Delete(DbPath);
        LocalTenant.Create(DbPath, _tenants);
        // Points the app at the tenant just created.
        Settings.AppIdent = LocalTenant.Id;
        using (var db = new SQLiteConnection(DbPath))
        {
            db.CreateTables(CreateFlags.None, typeof(ArtReceipt), typeof(ArtOrder), typeof(PrintQueueItem));
            // Seed traced by the statistics test: r1 (100, 60 by card) and r2 (50, no card) today
            // by two users, r3 a refund of -20 today, r0 from yesterday that today's figures must
            // leave out; one open and one closed order; one failed and one done print task.
            db.InsertAll(new object[]
            {
                new ArtReceipt { Guid = "r1", CreateDate = DateTime.Now, UserGuid = "g-petr", TotalValue = 100m, CardValue = 60m },
                new ArtReceipt { Guid = "r2", CreateDate = DateTime.Now, UserGuid = "g-jana", TotalValue = 50m, CardValue = 0m },
                new ArtReceipt { Guid = "r3", CreateDate = DateTime.Now, UserGuid = "g-petr", TotalValue = -20m, IsRefund = true },
                new ArtReceipt { Guid = "r0", CreateDate = DateTime.Today.AddDays(-1), UserGuid = "g-petr", TotalValue = 999m, CardValue = 999m },
                new ArtOrder { Guid = "o1" }, new ArtOrder { Guid = "o2", IsClosed = true },
                new PrintQueueItem { Kind = PrintTaskKind.FinPaper, Title = "R-7", State = PrintQueueState.Failed, CreatedAt = DateTime.UtcNow },
                new PrintQueueItem { Kind = PrintTaskKind.Bon, Title = "B-1", State = PrintQueueState.Done, CreatedAt = DateTime.UtcNow },
            });
        }

        // Sign-in on the sign-in page, as typed on the head.
        _app.Command("go //SignInPage");
        // The tiles are loaded before tapping, so the user's tile exists when the tap arrives.
        await _app.Ui(((SignInViewModel)Page.BindingContext).LoadUserTilesAsync);
        _app.Command("tap Petr Malý");
        // The PIN's digits are tapped one by one, as on the keypad.
        foreach (var key in "5678")
            _app.Command("tap " + key);
        _app.Command("tap SignInBtn");
        Assert.True(await AppFixture.WaitUntil(() => Page is HomePage));
        // Also waits for the user's name, because the page can show before its view model has the
        // signed-in user.
        Assert.True(await AppFixture.WaitUntil(() => Vm.UserInfoName == "Petr Malý"));
    }

    public async Task DisposeAsync()
    {
        await _app.Ui(async () =>
        {
            // Pops every modal without animation, so a modal left open by a test cannot block the
            // return to the sign-in page.
            while (Shell.Current.Navigation.ModalStack.Count > 0)
                await Shell.Current.Navigation.PopModalAsync(false);
            await Shell.Current.GoToAsync("//SignInPage");
        });
        ((IPersonService)AppServices.GetService<IAuthPerson>()).ClearUser();
        _tenants.Remove(LocalTenant.Id);
        // Pooled async connections are dropped before the file is deleted, since an open
        // connection could keep it in use.
        SQLiteAsyncConnection.ResetPool();
        File.Delete(DbPath);
        App.LoggedInTenantId = null;
        Settings.LoginFormName = Settings.AlwaysLoginUserGuid = string.Empty;
        foreach (var key in TouchedSettings)
            Preferences.Default.Remove(key);
    }

    /// <summary>
    /// The current page, reached through the shell's item, section and content, and created if not
    /// yet built.
    /// </summary>
    Page Page => _app.Ui(() => ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent());
    HomePageViewModel Vm => _app.Ui(() => (HomePageViewModel)Page.BindingContext);
    T Named<T>(string name) where T : Element => _app.Ui(() => Page.FindByName<T>(name));
    string Location => _app.Ui(() => Shell.Current.CurrentState.Location.ToString());

    [Fact]
    public void Statistics_show_todays_figures_of_the_tenant_and_collapse_is_kept()
    {
        var vm = Vm;
        // Traced from the seed: card 60 (r1 only, r0 is yesterday), other 90 = 100 + 50 − 60, 2
        // papers (the refund not counted), average 75 = 150 / 2, one refund of −20, one open order
        // (o2 is closed), and the signed-in user's revenue 100 from one paper.
        Assert.Equal(new[] { 60m, 90m, 2m, 75m, 1m, -20m, 1m, 100m, 1m },
            new[] { vm.StatsCard, vm.StatsOther, vm.StatsPapersCount, vm.StatsAvgReceipt, vm.StatsRefundsCount, vm.StatsRefundsValue,
                vm.StatsOpenOrders, vm.StatsMyRevenue, vm.StatsMyPapersCount }.Select(s => decimal.Parse(s)));
        var refunds = Named<StatTileView>("statsRefunds");
        // The refund tile is marked negative and its label ends with the refund count after a
        // middle dot.
        Assert.True(_app.Ui(() => refunds.IsNegative && refunds.LabelDisplay.EndsWith(" · 1")));
        // The value's spans joined read -20 with the current culture's decimal separator and two
        // decimals.
        Assert.Equal("-20" + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "00",
            _app.Ui(() => string.Concat(refunds.GetVisualTreeDescendants().OfType<Label>().SelectMany(l => l.FormattedText?.Spans ?? (IList<Span>)Array.Empty<Span>()).Select(s => s.Text))));
        // Without the web's address the tiles open nothing; with it, a tile opens the web's report.
        Assert.False(_app.Ui(() => refunds.ShowsChevron));

        // The toggle persists HomeStatsCollapsed and shows the compact host; a new view model
        // reads the setting and starts collapsed.
        _app.Command("tap statsToggle");
        Assert.True(Settings.HomeStatsCollapsed);
        Assert.True(_app.Ui(() => Named<ContentView>("statsCompactHost").IsVisible));
        Assert.False(new HomePageViewModel().IsStatsExpanded);
        _app.Command("tap statsToggle");
        Assert.False(Settings.HomeStatsCollapsed);
    }

    [Fact]
    public async Task Layout_follows_the_width_navigation_tiles_theme_flyout_and_back()
    {
        var page = (HomePage)Page;
        var grid = Named<Grid>("mainColumns");
        // Laid out at 1200 wide the page has two columns; at 500 wide it has one and shows the
        // narrow tile grid.
        _app.Ui(() => { Named<VerticalStackLayout>("pageContent").Layout(new Rect(0, 0, 1200, 800)); return 0; });
        Assert.Equal(2, _app.Ui(() => grid.ColumnDefinitions.Count));
        _app.Ui(() => { Named<VerticalStackLayout>("pageContent").Layout(new Rect(0, 0, 500, 800)); return 0; });
        Assert.Equal(1, _app.Ui(() => grid.ColumnDefinitions.Count));
        Assert.True(_app.Ui(() => Named<Grid>("statsTilesNarrow").IsVisible && !Named<Grid>("statsTilesWide").IsVisible));

        _app.Command("tap Light");
        Assert.Equal(AppTheme.Light, _app.Ui(() => Application.Current.UserAppTheme));
        // Light is persisted as 1.
        Assert.Equal(1, Settings.AppThemePreference);
        _app.Command("tap Dark");

        // True means the page handled the back press itself.
        Assert.True(_app.Ui(() => page.SendBackButtonPressed()));
        _app.Command("tap navSettings");
        Assert.True(await AppFixture.WaitUntil(() => Location == "//SetupHomePage"));
        await _app.Ui(() => Shell.Current.GoToAsync("//HomePage"));

        // The flyout's sign-out, as the head shows the open flyout.
        _app.Command("tap menuButton");
        Assert.True(_app.Ui(() => Shell.Current.FlyoutIsPresented));
        _app.Command("tap LogoutMenuItem");
        Assert.True(await AppFixture.WaitUntil(() => Location == "//SignInPage"));
        // The sign-in page reads its tiles again, the user who signed out chosen (before the tenant goes).
        Assert.True(await AppFixture.WaitUntil(() => _app.Ui(() => ((SignInViewModel)Page.BindingContext).SelectedUser?.Title) == "petr"));
    }

    [Fact]
    public async Task Backup_card_shows_the_last_backup_runs_it_now_and_opens_the_backups()
    {
        var folder = Directory.CreateTempSubdirectory("artemis-home-backup-").FullName;
        Settings.LocalBackupFolder = folder;
        Settings.LocalBackupAutoEnabled = true;
        Settings.LocalBackupMode = (int)BackupMode.Local;
        // A failed local backup result makes the card highlighted with the stale text.
        WeakReferenceMessenger.Default.Send(new BackupResultChangedMessage(false, BackupMode.Local, BackupErrorKind.None));
        Assert.True(await AppFixture.WaitUntil(() => Vm.IsBackupHighlighted));
        Assert.Equal(Loc.Get("HomeBackupStale"), Vm.BackupStatusText);

        // Run now writes exactly one backup.*.zip into the folder and clears the highlight.
        _app.Command("tap backupRunNowButton");
        Assert.True(await AppFixture.WaitUntil(() => !Vm.IsBackupHighlighted));
        Assert.Single(Directory.GetFiles(folder, "backup.*.zip"));
        Assert.Equal(Loc.Get("HomeBackupOk"), Vm.BackupStatusText);

        // The card's status text opens the backup list when tapped.
        _app.Command("tap " + Loc.Get("HomeBackupOk"));
        // The backups are pushed over the home page (not modally), so their back arrow returns to it.
        Assert.True(await AppFixture.WaitUntil(() => _app.Ui(() => Shell.Current.CurrentPage) is BasicChooseFileInDirectoryPage));
        _app.Command("tap arrow_back");
        Assert.True(await AppFixture.WaitUntil(() => _app.Ui(() => Shell.Current.CurrentPage) is HomePage));
        // The temporary backup folder is removed with its contents.
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task Install_the_update_installs_the_stored_download()
    {
        // The package install on the stored URL: deferred registration needs Windows 10 2004 or newer.
        static int Installs()
        {
            LogTools.FlushLogs();
            return Directory.EnumerateFiles(LogTools.LogDir, "log_*.log").Sum(f => SupportLogsSender.ReadShared(f)
                .Split("InstallAppUpdateAsync: odlozena registracia vyzaduje Windows 10 2004+").Length - 1);
        }
        // A stored newer version and download make the view model offer the update.
        AppUpdateState.Store("99.0.0", "https://web.test/releases", "https://web.test/app.msix");
        var before = Installs();
        try
        {
            await _app.Ui(() => ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)Vm.InstallUpdateCommand).ExecuteAsync(null));
            // Waits for the count to rise rather than for a fixed value, since earlier runs may
            // have logged the same line.
            Assert.True(await AppFixture.WaitUntil(() => Installs() > before));
            // Windows below 2004 asks for a restart: nothing is staged, so the update is still offered.
            Assert.True(Vm.IsUpdate);
        }
        finally
        {
            // Cleared in finally so later tests are offered no update.
            AppUpdateState.Clear();
        }
    }

    [Fact]
    public async Task Print_queue_button_lists_the_unprinted_tasks_and_tests_the_printers()
    {
        // Only the failed FinPaper task R-7 counts as unprinted; the done one does not.
        Assert.Equal(1, Vm.UnprintedCount);
        var printer = Directory.CreateTempSubdirectory("artemis-printer-").FullName;
        using var sarah = new SarahStandIn("Bar", 0, new Dictionary<string, string> { ["P1"] = printer });
        // The app reaches the print server through SarahUrlEndpoint; printer P1 writes into the
        // temporary folder.
        Settings.SarahUrlEndpoint = sarah.Url;

        _app.Command("tap printQueueButton");
        // The dialog lists the failed R-7 and leaves out the printed B-1.
        Assert.True(await AppFixture.WaitUntil(() => _app.Ui(() => _app.Host.Dialogs.Lines().Any(l => l.Contains("FinPaper") && l.Contains("R-7") && !l.Contains("B-1")))));
        _app.Command("accept");
        Assert.True(await AppFixture.WaitUntil(() => _app.Ui(() => _app.Host.Dialogs.Lines().Any(l => l.Contains(Loc.Get("HomePrinterOk"))))));
        _app.Command("accept");
        // Accepting tested the printers, leaving a single test-*.txt in P1's folder.
        Assert.Single(Directory.GetFiles(printer, "test-*.txt"));
    }

    [Fact]
    public async Task Job_indicator_follows_job_messages_and_the_service_state()
    {
        var progress = Named<Label>("progressText");
        // With no job running, the label shows the running text.
        Assert.Equal(Properties.AppResources.StateJobServiceRunning, _app.Ui(() => progress.Text));
        // The job detail only gives the messages a subject; the state's name, Sync, is what the
        // busy text shows.
        var job = JobBuilder.Create<Jobs.BackupLocalDataJob>().WithIdentity("x").Build();
        WeakReferenceMessenger.Default.Send(new JobStartedMessage(job, new JobDetailState(job.Key, "Sync")));
        Assert.True(await AppFixture.WaitUntil(() => _app.Ui(() => progress.Text) == string.Format(Properties.AppResources.StateJobServiceBusy, "Sync")));
        Assert.True(_app.Ui(() => Named<ActivityIndicator>("progressActivityRunningIcon").IsVisible));
        // The finished message brings the label back to the running text.
        WeakReferenceMessenger.Default.Send(new JobFinishedMessage(job, null, null));
        Assert.True(await AppFixture.WaitUntil(() => _app.Ui(() => progress.Text) == Properties.AppResources.StateJobServiceRunning));
    }
}
