/*
 * Base for Quartz sync jobs. A subclass supplies JobWork, and Execute looks up an optional
 * progress reporter by the run's id, then passes it and the run's cancellation token to that work.
 */
using Artemis.App.Helpers;
using Artemis.Data;
using Artemis.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Jobs
{
    [DisallowConcurrentExecution]
    abstract class JobSyncBase<TJob>
        : IJob
        where TJob : IJob, IJobSyncBaseProperty
    {
        const string ProgressIdKey = "progress_id";

        protected readonly ISaleInitialService SyncDataServerService;
        protected readonly ILogger<TJob> Logger;
        protected readonly ProgressSink ProgressSink;

        protected abstract Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork { get; }

        protected JobSyncBase(
              ILogger<TJob> logger
            , ISaleInitialService saleInitialService
            , IServiceProvider serviceProvider)
        {
            Logger = logger;
            SyncDataServerService = saleInitialService;
            // The sink may not be registered, so Execute checks it for null before use.
            ProgressSink = serviceProvider.GetService<ProgressSink>()!;
        }

        public virtual async Task Execute(IJobExecutionContext ctx)
        {
            // The reporter registered in ProgressSink under the run's "progress_id", if any.
            IProgress<ProgressInfo> progress = null;
            // The id is parsed from its string form. A missing or malformed id, or a missing sink,
            // leaves progress null, so JobWork must accept a null reporter.
            if (ctx.MergedJobDataMap.TryGetValue(ProgressIdKey, out var id) && Guid.TryParse(id?.ToString(), out var guid))
                ProgressSink?.TryGet(guid, out progress);
            await JobWork(ctx.CancellationToken, progress)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

    }
}
