/*
 * Restores data from a cloud backup picked by a BackupId that the scheduler passes in the job data
 * map. The JobWork delegate only receives a token and a progress reporter. So the explicit
 * IJob.Execute first copies the id from the merged job data map into _pendingBackupId, then awaits
 * base.Execute with the same context, and JobWork reads the field and hands it to the backup
 * service.
 */
using Artemis.App.Services;
using Artemis.Data;
using Artemis.Services;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Util;

namespace Artemis.App.Jobs;

/// <summary>
/// Obnova z cloudu podla BackupId.
/// </summary>
[DisallowConcurrentExecution]
[PersistJobDataAfterExecution]
internal class RestoreCloudDataJob : JobSyncBase<RestoreCloudDataJob>, IJobSyncBaseProperty, IJob
{
    public static JobKey JobKey { get; } = new JobKey(nameof(RestoreCloudDataJob), "backup");

    public const string BackupIdKey = "BackupId";

    private readonly IBackupDataService _backupDataService;
    private string? _pendingBackupId;

    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => Properties.AppResources.JobRestoreData;
    public static bool JobIsInternetRequired => true;
    public static bool JobUseStoreDurably => true;

    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork
        => (ct, pg) =>
        {
            var backupId = _pendingBackupId;
            // A missing, null or whitespace-only id fails the run with InvalidOperationException
            // before the backup service is touched.
            if (string.IsNullOrWhiteSpace(backupId))
                throw new InvalidOperationException("RestoreDataJob: BackupId chýba v JobDataMap.");

            return _backupDataService.RestoreFromCloudAsync(backupId!, pg, ct);
        };

    public RestoreCloudDataJob(
        ILogger<RestoreCloudDataJob> logger,
        IServiceProvider serviceProvider,
        IBackupDataService backupDataService)
        : base(logger, saleInitialService: null, serviceProvider: serviceProvider)
    {
        _backupDataService = backupDataService;
    }

    async Task IJob.Execute(IJobExecutionContext ctx)
    {
        // Must come before base.Execute so that JobWork sees the id of this run.
        ctx.MergedJobDataMap.TryGetString(BackupIdKey, out _pendingBackupId);
        await base.Execute(ctx).ConfigureAwait(false);
    }
}
