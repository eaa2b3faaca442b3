namespace Artemis.Shared.Data
{
    /// <summary>Waiting outbox entries of one record type and the ticks (UTC) of the oldest.</summary>
    public class SyncOutboxPendingCount
    {
        public int EntityType { get; set; }
        public int Count { get; set; }
        public long OldestTicks { get; set; }
    }
}
