/*
 * Quartz job that uploads a cloud backup through the shared backup base class, which this class
 * supplies with JobWork and the Server mode. Execute reads the run's merged job data first, so the
 * logs flag is set before the base class runs. It then hands the run's outcome to
 * RemoteSupportCommands whether the run succeeded or threw.
 */
using Artemis.App.Services;
using Artemis.App.ViewModels.Setup;
using Artemis.Data;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Util;

namespace Artemis.App.Jobs;

/// <summary>
/// Uploads a backup to the cloud. A remote support command starts it with "forceIncludeLogs" and
/// its "remoteRunId"; the scheduled run has neither.
/// </summary>
[DisallowConcurrentExecution]
internal class BackupCloudDataJob : BackupJobBase<BackupCloudDataJob>, IJobSyncBaseProperty
{
    public const string ForceIncludeLogsKey = "forceIncludeLogs";
    public const string RemoteRunIdKey = "remoteRunId";

    private readonly IBackupDataService _backupDataService;
    /// <summary>
    /// Per-run flag: Execute sets it before calling the base class, and JobWork reads it only when
    /// the work is invoked, so that order must stay.
    /// </summary>
    private bool _forceIncludeLogs;

    public static JobKey JobKey { get; } = new JobKey(typeof(BackupCloudDataJob).Name, "backup");

    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => Properties.AppResources.JobBackupData;

    public static bool JobIsInternetRequired => true;

    public static bool JobUseStoreDurably => true;

    public BackupCloudDataJob(
        ILogger<BackupCloudDataJob> logger,
        IServiceProvider serviceProvider,
        IBackupDataService backupDataService)
        : base(logger, serviceProvider)
    {
        this._backupDataService = backupDataService;
    }

    /// <summary>
    /// The lambda reads _forceIncludeLogs at call time, so it sees the value Execute stored for the
    /// current run.
    /// </summary>
    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork =>
        (ct, pg) => this._backupDataService.BackupToCloudAsync(pg, ct, _forceIncludeLogs);

    protected override BackupMode Mode => BackupMode.Server;

    public override async Task Execute(IJobExecutionContext ctx)
    {
        var data = ctx.MergedJobDataMap;
        // A missing key counts as false, so a scheduled run always passes false to the backup
        // service.
        _forceIncludeLogs = data.ContainsKey(ForceIncludeLogsKey) && data.GetBoolean(ForceIncludeLogsKey);
        // The return value is ignored; a run without an id still reaches the completion call
        // below.
        data.TryGetString(RemoteRunIdKey, out var runId);
        Exception? error = null;
        try
        {
            await base.Execute(ctx).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            error = ex;
            // throw; keeps the original stack and lets the scheduler see the failure; error holds
            // the same exception only for the completion call.
            throw;
        }
        finally
        {
            // The remote command waiting for this run is told its result.
            RemoteSupportCommands.CompleteBackupRun(runId, error);
        }
    }
}
