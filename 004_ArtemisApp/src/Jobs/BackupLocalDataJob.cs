/*
 * Quartz job for the local backup. The shared backup base class runs it in Local mode, and JobWork
 * passes the backup service the current folder and keep count. Unlike the cloud job, it needs no
 * internet, answers no job tag and takes no per-run data.
 */
using Artemis.App.Services;
using Artemis.App.ViewModels.Setup;
using Artemis.Data;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Jobs;

/// <summary>
/// Backs the database and settings up into the local backup folder; rotation keeps
/// Settings.LocalBackupKeepCount days.
/// </summary>
[DisallowConcurrentExecution]
internal class BackupLocalDataJob : BackupJobBase<BackupLocalDataJob>, IJobSyncBaseProperty
{
    private readonly IBackupDataService _backupDataService;

    public static JobKey JobKey { get; } = new JobKey(typeof(BackupLocalDataJob).Name, "backup");

    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => Properties.AppResources.JobBackupLocalData;

    public static bool JobIsInternetRequired => false;

    public static bool JobUseStoreDurably => true;

    /// <summary>
    /// Settings.LocalBackupFolder, or the app data's Backup folder when none is set.
    /// </summary>
    public static string BackupFolder => string.IsNullOrWhiteSpace(Settings.LocalBackupFolder)
        ? Path.Combine(FileSystem.AppDataDirectory, "Backup")
        : Settings.LocalBackupFolder;

    public BackupLocalDataJob(
        ILogger<BackupLocalDataJob> logger,
        IServiceProvider serviceProvider,
        IBackupDataService backupDataService)
        : base(logger, serviceProvider)
    {
        this._backupDataService = backupDataService;
    }

    /// <summary>
    /// Folder and keep count are read from settings each time the work is invoked, so a change
    /// applies from the next run. Example: with no folder set and the default keep count, the
    /// backup goes to AppDataDirectory/Backup with keep count 7.
    /// </summary>
    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork =>
        (ct, pg) => this._backupDataService.BackupToLocalAsync(BackupFolder, Settings.LocalBackupKeepCount, pg, ct);

    protected override BackupMode Mode => BackupMode.Local;
}
