using System.Globalization;
using System.Windows.Input;
using Artemis.App.Helpers;
using Artemis.App.Jobs;
using Artemis.App.Properties;
using Artemis.App.ModelsMessages;
using Artemis.App.Services;
using Artemis.App.ViewModels.Setup;
using Artemis.App.Views.Base;
using Artemis.App.Views.Setup;
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Services;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Quartz;

namespace Artemis.App.ViewModels;

/// <summary>
/// The home page: today's figures of the signed-in tenant's local database, the last backup, the
/// print queue, the signed-in user and venue, an update and the registration of a local venue.
/// </summary>
public class HomePageViewModel : BaseViewModel, INavigationHandler
{
    private bool _isStatsExpanded = !Settings.HomeStatsCollapsed;
    private bool _isBackupNagVisible, _isBackupHighlighted, _hasRefunds;
    private string _statsCard, _statsOther, _statsPapersCount, _statsAvgReceipt, _statsRefundsCount, _statsRefundsValue,
        _statsOpenOrders, _statsMyRevenue, _statsMyPapersCount, _userInfoName, _storeName, _backupNagText, _backupStatusText, _backupDetailText;
    private int _unprintedCount;

    public HomePageViewModel()
    {
        Title = Loc.Get("TitleHome");
        OpenStatsReportCommand = new AsyncRelayCommand(() => WebUrl.OpenURL(WebUrl.GetURL("reports")));
        OpenStatsOrdersCommand = new AsyncRelayCommand(() => WebUrl.OpenURL(WebUrl.GetURL("orders")));
        OpenStatsMineCommand = new AsyncRelayCommand(() => WebUrl.OpenURL(WebUrl.GetURL("reports.mine")));
        NavMenuItemCommand = new AsyncRelayCommand<string>(NavMenuItemAsync);
        OpenRegistrationCommand = new AsyncRelayCommand(() => WebUrl.OpenURL(WebUrl.GetURL(WebUrl.PostInstallKeyRef)));
        InstallUpdateCommand = new AsyncRelayCommand(InstallUpdateAsync);
        BackupNagLaterCommand = new RelayCommand(() => IsBackupNagVisible = false);
        OpenPrintQueueCommand = new AsyncRelayCommand(OpenPrintQueueAsync);
        OpenBackupCommand = new AsyncRelayCommand(OpenBackupAsync);
        RunBackupNowCommand = new AsyncRelayCommand(RunBackupNowAsync);
        ToggleStatsCommand = new RelayCommand(() => { Settings.HomeStatsCollapsed = IsStatsExpanded; IsStatsExpanded = !IsStatsExpanded; });
        WeakReferenceMessenger.Default.Register<HomePageViewModel, BackupResultChangedMessage>(this, (vm, _) => MainThread.BeginInvokeOnMainThread(vm.UpdateBackupState));
        UpdateBackupState();
    }

    public bool IsStatsExpanded
    {
        get => _isStatsExpanded;
        private set { if (SetProperty(ref _isStatsExpanded, value)) OnPropertyChanged(nameof(IsStatsFull)); }
    }
    /// <summary>The full figures (refunds, open orders, the user's own) show under the tiles while expanded.</summary>
    public bool IsStatsFull => IsStatsExpanded;
    /// <summary>The figures open the venue's reports on the web, which needs its address.</summary>
    public bool IsStatsNavigable => !string.IsNullOrWhiteSpace(Settings.WebCoreURL);
    public bool IsOpenOrdersNavigable => IsStatsNavigable;
    public bool IsSettingsNavVisible => true;
    /// <summary>A local venue is not registered at the cloud yet.</summary>
    public bool IsLicenceVisible => TenantContext?.ActiveTenant?.Type == TenantType.Local;
    public bool IsUpdate => AppUpdateState.ShouldPrompt;
    public string UpdateStatusText => !IsUpdate ? string.Empty : string.Format(Loc.Get("HomeUpdateAvailable"), AppUpdateState.Version);
    public string VerziaApp => AppInfo.Current.VersionString;

    public string StatsCard { get => _statsCard; private set => SetProperty(ref _statsCard, value); }
    public string StatsOther { get => _statsOther; private set => SetProperty(ref _statsOther, value); }
    public string StatsPapersCount { get => _statsPapersCount; private set => SetProperty(ref _statsPapersCount, value); }
    public string StatsAvgReceipt { get => _statsAvgReceipt; private set => SetProperty(ref _statsAvgReceipt, value); }
    public string StatsRefundsCount { get => _statsRefundsCount; private set => SetProperty(ref _statsRefundsCount, value); }
    public string StatsRefundsValue { get => _statsRefundsValue; private set => SetProperty(ref _statsRefundsValue, value); }
    public bool HasRefunds { get => _hasRefunds; private set => SetProperty(ref _hasRefunds, value); }
    public string StatsOpenOrders { get => _statsOpenOrders; private set => SetProperty(ref _statsOpenOrders, value); }
    public string StatsMyRevenue { get => _statsMyRevenue; private set => SetProperty(ref _statsMyRevenue, value); }
    public string StatsMyPapersCount { get => _statsMyPapersCount; private set => SetProperty(ref _statsMyPapersCount, value); }
    public string UserInfoName { get => _userInfoName; private set => SetProperty(ref _userInfoName, value); }
    public string StoreName { get => _storeName; private set => SetProperty(ref _storeName, value); }
    public int UnprintedCount { get => _unprintedCount; private set => SetProperty(ref _unprintedCount, value); }

    public bool IsBackupNagVisible { get => _isBackupNagVisible; private set => SetProperty(ref _isBackupNagVisible, value); }
    public string BackupNagText { get => _backupNagText; private set => SetProperty(ref _backupNagText, value); }
    /// <summary>The last backup failed or is overdue: the card shows in the warning colour.</summary>
    public bool IsBackupHighlighted { get => _isBackupHighlighted; private set => SetProperty(ref _isBackupHighlighted, value); }
    public string BackupStatusText { get => _backupStatusText; private set => SetProperty(ref _backupStatusText, value); }
    public string BackupDetailText { get => _backupDetailText; private set => SetProperty(ref _backupDetailText, value); }

    public ICommand OpenStatsReportCommand { get; }
    public ICommand OpenStatsOrdersCommand { get; }
    public ICommand OpenStatsMineCommand { get; }
    public ICommand NavMenuItemCommand { get; }
    public ICommand OpenRegistrationCommand { get; }
    public ICommand InstallUpdateCommand { get; }
    public ICommand BackupNagLaterCommand { get; }
    public ICommand ToggleStatsCommand { get; }
    public IAsyncRelayCommand OpenPrintQueueCommand { get; }
    public IAsyncRelayCommand OpenBackupCommand { get; }
    public IAsyncRelayCommand RunBackupNowCommand { get; }

    private static string Money(decimal value) => value.ToString("N2", CultureInfo.CurrentCulture);

    /// <summary>The database of the signed-in tenant.</summary>
    private string TenantDbPath => Path.Combine(TenantPaths.GetDbFolder(),
        TenantPaths.GetDataDbName(App.LoggedInTenantId ?? TenantContext?.ActiveTenant?.TenantId ?? Settings.AppIdent));

    private IArtemisDataProvider TenantDb() => new ArtemisDataProvider(TenantDbPath);

    /// <summary>Today's figures, the user and venue and the print queue, read from the tenant's database.</summary>
    public async Task LoadAsync()
    {
        var db = TenantDb();
        var me = PersonService?.UserCredentials?.Guid;
        var receipts = await db.GetReceipts(DateTime.Today, DateTime.MaxValue);
        var sales = receipts.Where(r => !r.IsRefund).ToList();
        var refunds = receipts.Where(r => r.IsRefund).ToList();
        var mine = sales.Where(r => r.UserGuid == me).ToList();
        StatsCard = Money(sales.Sum(r => r.CardValue));
        StatsOther = Money(sales.Sum(r => r.TotalValue - r.CardValue));
        StatsPapersCount = sales.Count.ToString(CultureInfo.CurrentCulture);
        StatsAvgReceipt = Money(sales.Count == 0 ? 0 : sales.Sum(r => r.TotalValue) / sales.Count);
        StatsRefundsCount = refunds.Count.ToString(CultureInfo.CurrentCulture);
        StatsRefundsValue = Money(refunds.Sum(r => r.TotalValue));
        HasRefunds = refunds.Count > 0;
        StatsOpenOrders = (await db.CountOpenOrders()).ToString(CultureInfo.CurrentCulture);
        StatsMyRevenue = Money(mine.Sum(r => r.TotalValue));
        StatsMyPapersCount = mine.Count.ToString(CultureInfo.CurrentCulture);
        UnprintedCount = (await db.GetUnprintedPrintTasks()).Count;
        UserInfoName = (await db.SearchUsers(new LoadUsersArgs())).Items?.FirstOrDefault(u => u.Guid == me)?.DisplayName;
        StoreName = TenantContext?.ActiveTenant?.DisplayName;
        UpdateBackupState();
    }

    /// <summary>The backup card and the reminder from the last backup's result (BackupStatus).</summary>
    private void UpdateBackupState()
    {
        var info = BackupStatus.Current;
        IsBackupHighlighted = info.Status is BackupHomeStatus.Failed or BackupHomeStatus.Stale;
        BackupStatusText = Loc.Get("HomeBackup" + info.Status);
        BackupDetailText = info.LastSuccessAt is { } at
            ? string.Format(Loc.Get("HomeBackupLast"), at.ToLocalTime().ToString("g", CultureInfo.CurrentCulture))
            : Loc.Get("HomeBackupNever");
        IsBackupNagVisible = File.Exists(TenantDbPath) && BackupStatus.IsForcedReminderDue(Settings.LastBackupAt, File.GetCreationTimeUtc(TenantDbPath));
        BackupNagText = string.Format(Loc.Get("HomeBackupNag"), BackupStatus.ForcedReminderDays);
    }

    /// <summary>A route of the shell, or "Backup" for the backup screen.</summary>
    private Task NavMenuItemAsync(string item)
        => item == "Backup" ? OpenBackupAsync() : NavigationService.NavigateToAsync("//" + item);

    /// <summary>
    /// The backups of the chosen backup target: the folder's files for local backups, else those on
    /// the server (the cloud or Google Drive). The folder's list has no close control of its own, so
    /// it is pushed and left by its back button; the server's page closes itself.
    /// </summary>
    private Task OpenBackupAsync()
        => Settings.LocalBackupMode == (int)BackupMode.Local
            ? Shell.Current.Navigation.PushAsync(new BasicChooseFileInDirectoryPage())
            : Shell.Current.Navigation.PushModalAsync(new BackupChooseFromServerPage());

    /// <summary>A staged update waits for the restart and is no longer offered; other results leave the offer.</summary>
    private async Task InstallUpdateAsync()
    {
        if (await App.Services.InstallAppUpdateAsync(AppUpdateState.DownloadUrl) != AppUpdateInstallResult.PendingRestart)
            return;
        AppUpdateState.MarkPendingRestart();
        OnPropertyChanged(nameof(IsUpdate));
        OnPropertyChanged(nameof(UpdateStatusText));
    }

    /// <summary>Runs the backup job of the chosen target now; its result updates the card.</summary>
    private async Task RunBackupNowAsync()
    {
        JobKey job = (BackupMode)Settings.LocalBackupMode switch
        {
            BackupMode.Server => BackupCloudDataJob.JobKey,
            BackupMode.GoogleDrive => BackupGoogleDriveDataJob.JobKey,
            _ => BackupLocalDataJob.JobKey,
        };
        var error = await JobRunner.RunAsync(job, new JobDataMap(), null);
        UpdateBackupState();
        if (error != null)
            await Shell.Current.DisplayAlert(Loc.Get("HomeBackupTitle"), error.Message, AppResources.DialogOK);
    }

    /// <summary>The print tasks waiting in the queue, oldest first.</summary>
    private async Task OpenPrintQueueAsync()
    {
        var tasks = await TenantDb().GetUnprintedPrintTasks();
        UnprintedCount = tasks.Count;
        var lines = tasks.Select(t => $"{t.CreatedAt.ToLocalTime():t}  {t.Kind}  {t.Title}  ({t.State})");
        await Shell.Current.DisplayAlert(Loc.Get("HomePrintQueueTitle"), string.Join(Environment.NewLine, lines), AppResources.DialogOK);
    }

    public void OnNavigatedTo(INavigationParameters parameters) => _ = LoadAsync();
    public void OnNavigatedFrom(INavigationParameters parameters) { }
    public void OnNavigatingTo(INavigationParameters parameters) { }
    public bool CanNavigate(INavigationParameters parameters) => true;
}
