using Artemis.Bussiness.Data;

namespace Artemis.Services
{
    /// <summary>
    /// E-mails of the reports: queued in the local database, sent later or at once.
    /// </summary>
    public interface IReportEmailDispatcher
    {
        /// <summary>Sends at most <paramref name="max"/> report e-mails not yet sent.</summary>
        Task ProcessPendingAsync(int max, CancellationToken token = default);

        /// <summary>Queues the report's e-mail to the report recipients; sends it at once with <paramref name="sendNow"/>.</summary>
        Task SendIntervalReportAsync(ArtIntervalReport report, bool sendNow, CancellationToken token = default);

        /// <summary>Queues the report's e-mail to the report recipients; sends it at once with <paramref name="sendNow"/>.</summary>
        Task SendPluReportAsync(ArtPluReport report, bool sendNow, CancellationToken token = default);
    }
}
