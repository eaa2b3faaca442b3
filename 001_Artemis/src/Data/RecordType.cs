namespace Artemis.Data
{
    /// <summary>
    /// The kinds of documents the sync outbox carries (<see cref="SyncOutboxItem.EntityType"/>).
    /// </summary>
    public enum RecordType
    {
        StockInChequeHeader = 1,
        PaymentsReceiveHeader = 2,
        StockOutCashReportHeader = 3,
        JobOrderTask = 4,
    }
}
