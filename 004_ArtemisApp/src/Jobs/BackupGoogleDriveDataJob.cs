/*
 * Scheduled job that backs up application data to Google Drive through IBackupDataService, passing
 * the scheduler's progress and cancellation on. The backup base class records each run's success
 * or failure under the GoogleDrive mode.
 */
using Artemis.App.Services;
using Artemis.Data;
using Artemis.App.ViewModels.Setup;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Jobs;

[DisallowConcurrentExecution]
internal class BackupGoogleDriveDataJob : BackupJobBase<BackupGoogleDriveDataJob>, IJobSyncBaseProperty
{
    private readonly IBackupDataService _backupDataService;

    public static JobKey JobKey { get; } = new JobKey(typeof(BackupGoogleDriveDataJob).Name, "backup");

    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => Properties.AppResources.JobBackupGoogleDriveData;

    public static bool JobIsInternetRequired => true;

    public static bool JobUseStoreDurably => true;

    public BackupGoogleDriveDataJob(
        ILogger<BackupGoogleDriveDataJob> logger,
        IServiceProvider serviceProvider,
        IBackupDataService backupDataService)
        : base(logger, serviceProvider)
    {
        this._backupDataService = backupDataService;
    }

    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork =>
    (ct, pg) =>
    {
        // Read on every run, so a changed setting applies from the next backup; the local keep
        // count is used for the Drive backup too.
        var keep = Settings.LocalBackupKeepCount;
        return this._backupDataService.BackupToGoogleDriveAsync(keep, pg, ct);
    };

    protected override BackupMode Mode => BackupMode.GoogleDrive;
}
