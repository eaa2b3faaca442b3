/*
 * Quartz job that counts its runs: it reads Counter from the job data map (zero if absent),
 * increments it, waits fifteen seconds, then stores it back, logging start and finish.
 */
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Jobs;

/// <summary>
/// PersistJobDataAfterExecution keeps the Counter written to the data map for the next run;
/// DisallowConcurrentExecution stops two runs of this job detail from overlapping.
/// </summary>
[PersistJobDataAfterExecution]
[DisallowConcurrentExecution]
public class TickTockJob : IJob
{
    public static readonly JobKey Key = new(nameof(TickTockJob), "system");

    readonly ILogger<TickTockJob> Logger;
    private int test = 0;

    public TickTockJob(ILogger<TickTockJob> logger)
    {
        Logger = logger;
    }

    public async Task Execute(IJobExecutionContext ctx)
    {
        if (ctx.RefireCount > 10)
        {
            // refuse to continue retrying even if requested
            return;
        }

        try
        {
            var map = ctx.JobDetail.JobDataMap;
            var count = map.ContainsKey("Counter") ? map.GetInt("Counter") : 0;
            count++;
            test++;

            Logger.LogInformation("{JobName} started {Key} count {count} test {test}", nameof(TickTockJob), ctx.JobDetail.Key, count, test);

            // Cancelling the token aborts the delay, the catch rethrows it as a
            // JobExecutionException, and Counter is not stored.
            await Task.Delay(15000, ctx.CancellationToken);

            map.Put("Counter", count);
            Logger.LogInformation("{JobName} finished {Key} count {count} test {test}", nameof(TickTockJob), ctx.JobDetail.Key, count, test);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "{JobName} error {Key} test {test}", nameof(TickTockJob), ctx.JobDetail.Key, test);
            throw new JobExecutionException(ex.Message, ex, refireImmediately: false);
        }

    }
}
