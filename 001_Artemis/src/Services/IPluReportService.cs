using Artemis.Bussiness.Data;

namespace Artemis.Services
{
    /// <summary>
    /// PLU reports of the sales in the local database.
    /// </summary>
    public interface IPluReportService
    {
        /// <summary>
        /// Makes and stores the PLU report of the sales since the last one; a
        /// <see cref="Tools.MessageException"/> when there are none.
        /// </summary>
        Task<ArtPluReport> CreatePluReport(ArtUser author, CancellationToken token = default);
    }
}
