using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Artemis.App.ModelsMessages
{
    public class JobInteruptMessage : ValueChangedMessage<string>
    {
        /// <summary>
        /// The payload is only the job name.
        /// </summary>
        public JobInteruptMessage(string jobName) : base(jobName)
        {
        }
    }
}
