/*
 * Carries a job name as the message value, together with a force flag, an optional progress
 * reporter and an optional Quartz JobDataMap.
 */
using Artemis.Data;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Quartz;
using System;

namespace Artemis.App.ModelsMessages
{
    public class JobRunMessage : ValueChangedMessage<string>
    {
        /// <summary>
        /// When omitted, the progress reporter and job data stay null and ForceRun is false; the
        /// three-argument form always passes a null reporter.
        /// </summary>
        public JobRunMessage(string jobName, bool forceRun = false,
            IProgress<ProgressInfo> progressInfo = null, JobDataMap jobData = null) : base(jobName)
        {
            ProgressInfo = progressInfo;
            ForceRun = forceRun;
            JobData = jobData;
        }

        /// <summary>The form the notify service sends: a forced run with its job data.</summary>
        public JobRunMessage(string jobName, bool force, JobDataMap data = null) : this(jobName, force, null, data)
        {
        }

        public IProgress<ProgressInfo> ProgressInfo { get; }
        public bool ForceRun { get; }
        public JobDataMap JobData { get; }

    }
}
