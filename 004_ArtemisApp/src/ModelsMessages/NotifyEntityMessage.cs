/*
 * Passes an EntityChangeMessage through the messenger as the value of a ValueChangedMessage.
 */
using Artemis.MessagesModels;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Artemis.App.ModelsMessages
{
    public class NotifyEntityMessage : ValueChangedMessage<EntityChangeMessage>
    {
        public NotifyEntityMessage(EntityChangeMessage entityChangeMessage) : base(entityChangeMessage)
        {
        }
    }
}
