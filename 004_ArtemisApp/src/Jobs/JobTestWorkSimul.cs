/*
 * Simulates a long sync job for testing the scheduler. It logs a numbered step every five seconds
 * until five minutes have passed or the run is cancelled, then logs how it ended.
 */
using Artemis.Data;
using Artemis.Services;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Jobs
{
    [DisallowConcurrentExecution]
    class JobTestWorkSimul
        : JobSyncBase<JobTestWorkSimul>
        , IJobSyncBaseProperty
    {
        public static JobKey JobKey { get; } =
            new JobKey(nameof(JobTestWorkSimul) , "data");

        public static bool SubscribeJobTag(string jobTag) => false;

        public static string JobDescription => "Job test simul";

        public static bool JobIsInternetRequired => true;

        public static bool JobUseStoreDurably => true;

        protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork
        {
            get
            {
                // The progress reporter from the base class is ignored.
                return (token, pg)=> WorkSimTest(token);
            }
        }
        public JobTestWorkSimul(
              ILogger<JobTestWorkSimul> logger
            , ISaleInitialService saleInitialService
            , IServiceProvider serviceProvider)
            : base(
                  logger: logger
                , saleInitialService: saleInitialService
                , serviceProvider: serviceProvider)
        {

        }

        private Task WorkSimTest(CancellationToken ct)
        {
            Logger.LogInformation("SyncDataFinPapers started");
            var started = DateTime.Now;
            int i = 0;
            // The body runs at least once, so even an already cancelled token costs one 5-second
            // step. For example, a start at 10:00 keeps stepping while 10:05 is still later than
            // now, which gives about 60 steps.
            do
            {
                ++i;
                // This waits synchronously and the delay takes no token, so cancellation is
                // noticed only between steps.
                Task.Delay(5000).Wait();
                Logger.LogInformation($"SyncDataFinPapers doing {i}");
            } while (!ct.IsCancellationRequested && started.AddMinutes(5) > DateTime.Now);

            if (ct.IsCancellationRequested)
                Logger.LogInformation("SyncDataFinPapers canceled end");
            else
                Logger.LogInformation("SyncDataFinPapers end");

            // All the work finishes before this return, so the task handed back is already
            // complete.
            return Task.CompletedTask;
        }
    }
}
