namespace Artemis.MessagesModels
{
    /// <summary>The venue's delivery availability changed in the cloud: its header is redrawn.</summary>
    public class HybridDeliveryAvailabilityChangedMessage
    {
    }
}
