using Artemis.App.Helpers;
using Artemis.App.ModelsMessages;
using Quartz;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;

namespace Artemis.App.Jobs
{
    /// <summary>
    /// Job Listener
    /// monitors the execution of jobs.
    /// defines what happens before and after job Executions.
    /// do logging etc.
    /// </summary>
    public class JobEventsListener : IJobListener
    {
        /// <summary>
        /// JobDataMap flag: potlaci INFO log "START/END {Job}" pre tiche joby s vysokou frekvenciou.
        /// ERROR sa loguje aj pri quiet - problemy treba videt.
        /// </summary>
        public const string QuietLogKey = "quiet_log";

        public string Name => "JobEvents";

        private readonly ILogger<JobEventsListener> log;

        /// <summary>
        /// Constructor class JobEventsListener.
        /// Used for dependency injection.
        /// </summary>
        public JobEventsListener(ILogger<JobEventsListener> log)
        {
            this.log = log;
        }

        /// <summary>
        /// A missing key means not quiet, so jobs log by default.
        /// </summary>
        private static bool IsQuiet(IJobExecutionContext ctx)
        {
            var jd = ctx.MergedJobDataMap;
            return jd.ContainsKey(QuietLogKey) && jd.GetBoolean(QuietLogKey);
        }

        private JobDetailState GetJobDetailState(JobKey keyJob)
        {
            // The lookup returns null when the job is not registered in the state list. Callers
            // must handle null, and the message is still sent with a null state.
            return App.Services.GetJobsDetailState().FirstOrDefault(j => j.JobKey?.Equals(keyJob) ?? false);
        }

        /// <summary>
        /// Called by the Scheduler when a JobDetail is about to be executed.
        /// </summary>
        /// <param name="ctx"></param>
        public Task JobToBeExecuted(IJobExecutionContext ctx, CancellationToken ct)
        {
            if (!IsQuiet(ctx))
                log.LogInformation("START {Job} @ {Time}", ctx.JobDetail.Key, DateTimeOffset.Now);

            // Nastav stav job-a v App-ovom JobsDetailState.
            var state = GetJobDetailState(ctx.JobDetail.Key);
            if (state is not null)
            {
                state.JobState = JobStateEnum.Running;
                // StartRun is stored here so that JobWasExecuted can compute the duration from it.
                state.StartRun = DateTimeOffset.Now.ToLocalTime();
                // Duration is cleared so that the UI does not show the previous run's time while
                // this one is running.
                state.Duration = null;
            }
            WeakReferenceMessenger.Default.Send(new JobStartedMessage(ctx.JobDetail, state));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called by the Scheduler when a JobDetail was about to be executed
        /// but a TriggerListener vetoed its execution.
        /// </summary>
        /// <param name="ctx"></param>
        public Task JobExecutionVetoed(IJobExecutionContext ctx, CancellationToken ct)
        {
            if (!IsQuiet(ctx))
                log.LogWarning("VETO {Job}", ctx.JobDetail.Key);

            var state = GetJobDetailState(ctx.JobDetail.Key);
            if (state is not null)
            {
                state.JobState = JobStateEnum.Vetoed;
                // StartRun is cleared because a vetoed run never started. A later duration
                // computed from it becomes null, not a stale value.
                state.StartRun = null;
            }
            WeakReferenceMessenger.Default.Send(new JobVetoedMessage(ctx.JobDetail, state));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called by the Scheduler after a JobDetail has been executed.
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="jobExecutionException"></param>
        public Task JobWasExecuted(IJobExecutionContext ctx, JobExecutionException? jobExecutionException, CancellationToken ct)
        {
            bool hasError = jobExecutionException is not null;
            // Failures are logged even for quiet jobs, so that problems remain visible.
            if (hasError)
                log.LogError(jobExecutionException, "END (FAILED) {Job}", ctx.JobDetail.Key);
            else if (!IsQuiet(ctx))
                log.LogInformation("END (OK) {Job} in {Ms} ms", ctx.JobDetail.Key, ctx.JobRunTime.TotalMilliseconds);

            var state = GetJobDetailState(ctx.JobDetail.Key);
            if (state is not null)
            {
                state.LastRun = DateTimeOffset.Now.ToLocalTime();
                // If StartRun is null, for example when the state appeared after the start event,
                // the Duration comes out null.
                state.Duration = state.LastRun - state.StartRun;
                state.JobState = hasError ? JobStateEnum.Faulted : JobStateEnum.Completed;
            }
            WeakReferenceMessenger.Default.Send(new JobFinishedMessage(ctx.JobDetail, state, jobExecutionException));
            return Task.CompletedTask;
        }
    }


}
