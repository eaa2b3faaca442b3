/*
 * Restores data from a local ZIP file whose path arrives under ZipFilePathKey in the job data map.
 * The explicit IJob.Execute stores the path in _pendingZipFilePath and then awaits base.Execute.
 * JobWork checks the stored path and passes it, along with the progress reporter and cancellation
 * token, to RestoreFromZipAsync.
 */
using Artemis.App.Services;
using Artemis.Data;
using Artemis.Services;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Util;

namespace Artemis.App.Jobs;

/// <summary>
/// Job na obnovu zo ZIP-u.
/// ZipFilePath sa odovzda cez JobDataMap pri planovani.
/// </summary>
[DisallowConcurrentExecution]
[PersistJobDataAfterExecution]
internal class RestoreLocalDataJob : JobSyncBase<RestoreLocalDataJob>, IJobSyncBaseProperty, IJob
{
    public static JobKey JobKey { get; } = new JobKey(nameof(RestoreLocalDataJob), "backup");

    public const string ZipFilePathKey = "ZipFilePath";

    private readonly IBackupDataService _backupDataService;
    private string? _pendingZipFilePath;

    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => Properties.AppResources.JobRestoreLocalData;
    /// <summary>
    /// False because the restore reads a file path on the device rather than calling a remote
    /// store.
    /// </summary>
    public static bool JobIsInternetRequired => false;
    public static bool JobUseStoreDurably => true;

    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork
        => (ct, pg) =>
        {
            var path = _pendingZipFilePath;
            // A null, empty or whitespace-only path throws InvalidOperationException, and
            // RestoreFromZipAsync is not called.
            if (string.IsNullOrWhiteSpace(path))
                throw new InvalidOperationException("RestoreLocalDataJob: ZipFilePath chýba v JobDataMap.");

            return _backupDataService.RestoreFromZipAsync(path!, pg, ct);
        };

    public RestoreLocalDataJob(
        ILogger<RestoreLocalDataJob> logger,
        IServiceProvider serviceProvider,
        IBackupDataService backupDataService)
        : base(logger, saleInitialService: null, serviceProvider: serviceProvider)
    {
        _backupDataService = backupDataService;
    }

    async Task IJob.Execute(IJobExecutionContext ctx)
    {
        // This runs first so that the path read from the merged job data map is in the field when
        // base.Execute runs JobWork.
        ctx.MergedJobDataMap.TryGetString(ZipFilePathKey, out _pendingZipFilePath);
        await base.Execute(ctx).ConfigureAwait(false);
    }
}
