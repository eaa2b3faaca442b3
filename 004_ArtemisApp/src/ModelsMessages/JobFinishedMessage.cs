/*
 * Announces a finished Quartz job, with its IJobDetail as the value, plus the JobDetailState and
 * any JobExecutionException.
 */
using Artemis.App.Helpers;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Quartz;

namespace Artemis.App.ModelsMessages
{
    public class JobFinishedMessage : ValueChangedMessage<IJobDetail>
    {
        public IJobDetail JobDetail => Value;

        public JobDetailState JobDetailState { get; }

        public readonly JobExecutionException JobEx;

        /// <summary>
        /// A null state alone is not an error; an Error state or a non-null exception makes it one.
        /// </summary>
        public bool IsError => JobDetailState?.JobState == JobStateEnum.Error || JobEx != null; 


        public JobFinishedMessage(IJobDetail jobInfo, JobDetailState jobDetailState, JobExecutionException jobExecutionException) : base(jobInfo)
        {
            JobEx = jobExecutionException;
            JobDetailState = jobDetailState;
        }

    }
}
