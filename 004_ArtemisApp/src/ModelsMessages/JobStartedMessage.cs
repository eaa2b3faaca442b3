/*
 * Announces a started Quartz job, with its IJobDetail as the value and the JobDetailState given at
 * construction.
 */
using Artemis.App.Helpers;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Quartz;

namespace Artemis.App.ModelsMessages
{
    public class JobStartedMessage : ValueChangedMessage<IJobDetail>
    {
        public IJobDetail JobDetail => Value;

        public JobDetailState JobDetailState { get; }

        public JobStartedMessage(IJobDetail jobInfo, JobDetailState jobDetailState) : base(jobInfo) 
        {
            JobDetailState = jobDetailState;
        }
    }
}
