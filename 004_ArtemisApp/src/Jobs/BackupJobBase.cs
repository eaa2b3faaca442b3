/*
 * Base for backup jobs that wraps the shared job execution and records each run's outcome under
 * the mode supplied by the derived job.
 */
using Artemis.App.Helpers;
using Artemis.App.ViewModels.Setup;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Jobs;

internal abstract class BackupJobBase<TJob> : JobSyncBase<TJob>
    where TJob : IJob, IJobSyncBaseProperty
{
    protected BackupJobBase(ILogger<TJob> logger, IServiceProvider serviceProvider)
        : base(logger, null, serviceProvider)
    {
    }

    protected abstract BackupMode Mode { get; }

    public override async Task Execute(IJobExecutionContext ctx)
    {
        try
        {
            await base.Execute(ctx).ConfigureAwait(false);
            // Reached only when the base execution finished without throwing.
            BackupResultRecorder.RecordSuccess(this.Mode);
        }
        catch (Exception ex) when (ex is not OperationCanceledException && ex.InnerException is not OperationCanceledException)
        {
            // Cancellation, direct or wrapped as the inner exception, is recorded neither as
            // failure nor as success and simply propagates; other errors are recorded and then
            // rethrown, so the scheduler still sees them.
            BackupResultRecorder.RecordFailure(this.Mode, ex);
            throw;
        }
    }
}
