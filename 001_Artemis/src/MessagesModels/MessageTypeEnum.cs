using Artemis.Shared.Data;



namespace Artemis.MessagesModels
{
    /// <summary>
    /// Status wysłanego i odebranego komunikatu
    /// </summary>
    public enum MessageTypeEnum
    {
        /// <summary>
        /// New marks a created entity, Updated a changed one and Deleted a removed one; NoChange
        /// and Ignore carry no entity change.
        /// </summary>
        New,
        NoChange,
        Updated,
        Deleted,
        Ignore
    }
}
