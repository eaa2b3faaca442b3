namespace Artemis.MessagesModels
{
    /// <summary>The prepares (kitchen tasks) changed: their views reload them.</summary>
    public class PreparesChangedMessage
    {
    }
}
