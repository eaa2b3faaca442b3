namespace Artemis.Services
{
    /// <summary>
    /// E-mails of papers (receipts) queued in the local database.
    /// </summary>
    public interface IPaperEmailDispatcher
    {
        /// <summary>Sends at most <paramref name="max"/> paper e-mails not yet sent.</summary>
        Task ProcessPendingAsync(int max, CancellationToken token = default);
    }
}
