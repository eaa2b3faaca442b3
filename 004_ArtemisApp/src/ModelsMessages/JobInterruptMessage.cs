/*
 * Carries only a job name as its value, for an interrupt request.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Artemis.App.ModelsMessages
{
    public class JobInterruptMessage : ValueChangedMessage<string>
    {
        public JobInterruptMessage(string jobName) : base(jobName)
        {
        }
    }
}
