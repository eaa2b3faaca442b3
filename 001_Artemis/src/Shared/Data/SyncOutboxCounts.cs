namespace Artemis.Shared.Data
{
    /// <summary>Documents waiting in the sync outbox by kind; the oldest as Unix seconds (0 none).</summary>
    public class SyncOutboxCounts
    {
        public int Receipts { get; set; }
        public int Payments { get; set; }
        public int CashReports { get; set; }
        public int OrderTasks { get; set; }
        public long OldestWaiting { get; set; }
    }
}
