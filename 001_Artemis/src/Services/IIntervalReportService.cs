using Artemis.Bussiness.Data;

namespace Artemis.Services
{
    /// <summary>
    /// Interval reports (closings) of the sales in the local database.
    /// </summary>
    public interface IIntervalReportService
    {
        /// <summary>The months (yyyyMM) that already have an interval report.</summary>
        Task<ICollection<int>> GetExistingPeriods(CancellationToken token = default);

        /// <summary>Makes and stores the interval report of one month.</summary>
        Task<ArtIntervalReport> CreateMonthReport(int year, int month, ArtUser author, CancellationToken token = default);
    }
}
