/*
 * Restores data from a Google Drive file whose id the scheduler puts under FileIdKey in the job
 * data map. Since the work delegate gets only a token and a progress reporter, the explicit
 * IJob.Execute copies the id into _pendingFileId and then awaits base.Execute. JobWork later reads
 * that field and passes it, with progress and cancellation, to RestoreFromGoogleDriveAsync.
 */
using Artemis.App.Services;
using Artemis.Data;
using Artemis.Services;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Util;

namespace Artemis.App.Jobs;

/// <summary>
/// Job na obnovu zo Google Drive.
/// FileId sa odovzda cez JobDataMap pri planovani.
/// </summary>
[DisallowConcurrentExecution]
[PersistJobDataAfterExecution]
internal class RestoreGoogleDriveDataJob : JobSyncBase<RestoreGoogleDriveDataJob>, IJobSyncBaseProperty, IJob
{
    public static JobKey JobKey { get; } = new JobKey(nameof(RestoreGoogleDriveDataJob), "backup");

    public const string FileIdKey = "FileId";

    private readonly IBackupDataService _backupDataService;
    /// <summary>
    /// Holds the id only from the start of Execute until JobWork reads it in the same run.
    /// </summary>
    private string? _pendingFileId;

    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => Properties.AppResources.JobRestoreGoogleDriveData;
    public static bool JobIsInternetRequired => true;
    public static bool JobUseStoreDurably => true;

    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork
        => (ct, pg) =>
        {
            var fileId = _pendingFileId;
            // An id such as "  " counts as missing too, so the restore service is never called
            // with a blank id.
            if (string.IsNullOrWhiteSpace(fileId))
                throw new InvalidOperationException("RestoreGoogleDriveDataJob: FileId chýba v JobDataMap.");

            return _backupDataService.RestoreFromGoogleDriveAsync(fileId!, pg, ct);
        };

    public RestoreGoogleDriveDataJob(
        ILogger<RestoreGoogleDriveDataJob> logger,
        IServiceProvider serviceProvider,
        IBackupDataService backupDataService)
        : base(logger, saleInitialService: null, serviceProvider: serviceProvider)
    {
        _backupDataService = backupDataService;
    }

    async Task IJob.Execute(IJobExecutionContext ctx)
    {
        // The copy has to happen before base.Execute, or JobWork would find no id.
        ctx.MergedJobDataMap.TryGetString(FileIdKey, out _pendingFileId);
        await base.Execute(ctx).ConfigureAwait(false);
    }
}
