/*
 * A messenger signal for an app resume, whose value is always true.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Artemis.App.ModelsMessages
{
    public class AppResumedMessage : ValueChangedMessage<bool>
    {
        public AppResumedMessage() : base(true)
        {
        }
    }
}
