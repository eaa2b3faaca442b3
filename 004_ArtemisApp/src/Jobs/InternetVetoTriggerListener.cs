/*
 * Vetoes a Quartz trigger's job run when the merged job data marks the job as needing internet and
 * the device has neither full nor constrained internet access. The other listener callbacks do
 * nothing.
 */
using Microsoft.Maui.Networking;
using Quartz;

namespace Artemis.App.Jobs
{
    /// <summary>
    /// Trigger listener: ak job vyzaduje internet, a zariadenie je offline, veto.
    /// </summary>
    public class InternetVetoTriggerListener : ITriggerListener
    {
        private readonly string RequiresInternetKey;

        public string Name => "InternetVeto";

        /// <summary>
        /// The key name is configurable, and it must match the key under which jobs store their
        /// internet flag.
        /// </summary>
        public InternetVetoTriggerListener(string requiresInternetKey = "requires_internet")
        {
            RequiresInternetKey = requiresInternetKey;
        }

        /// <summary>
        /// TriggerListener
        /// </summary>
        public Task<bool> VetoJobExecution(ITrigger trigger, IJobExecutionContext context, CancellationToken ct = default)
        {
            JobDataMap md = context.MergedJobDataMap;
            // A missing key counts as not needing internet, so jobs without the flag are never
            // vetoed.
            bool requiresInternet = md.ContainsKey(RequiresInternetKey) && md.GetBoolean(RequiresInternetKey);
            NetworkAccess current = Connectivity.Current.NetworkAccess;
            // ConstrainedInternet counts as online, so only states such as None, Local or Unknown
            // veto a flagged job.
            if (requiresInternet && current != NetworkAccess.Internet && current != NetworkAccess.ConstrainedInternet)
            {
                // Returning true makes Quartz skip this run and report it to job listeners as
                // vetoed.
                return Task.FromResult(result: true);
            }

            return Task.FromResult(result: false);
        }

        public Task TriggerFired(ITrigger trigger, IJobExecutionContext context, CancellationToken ct = default)
        {
            return Task.CompletedTask;
        }

        public Task TriggerMisfired(ITrigger trigger, CancellationToken ct = default)
        {
            return Task.CompletedTask;
        }

        public Task TriggerComplete(ITrigger trigger, IJobExecutionContext context, SchedulerInstruction code, CancellationToken ct = default)
        {
            return Task.CompletedTask;
        }
    }
}
