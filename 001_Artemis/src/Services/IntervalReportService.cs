/*
 * Builds monthly interval reports from the receipts in the local database and stores them there.
 * CreateMonthReport loads the month's receipts, splits refunds from sales, sums the values and
 * inserts one report row with a new Guid. GetExistingPeriods lists the yyyyMM periods already
 * stored.
 */
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Shared.Api;

namespace Artemis.Services
{
    public class IntervalReportService : IIntervalReportService
    {
        private readonly IArtemisDataProvider _dataProvider;
        private readonly IAuthPerson _person;

        public IntervalReportService(IArtemisDataProvider dataProvider, IAuthPerson person)
        {
            _dataProvider = dataProvider;
            _person = person;
        }

        /// <summary>
        /// The HashSet drops duplicate periods and makes Contains checks quick.
        /// </summary>
        public async Task<ICollection<int>> GetExistingPeriods(CancellationToken token = default)
            => new HashSet<int>(await _dataProvider.GetIntervalReportPeriods(token).ConfigureAwait(false));

        public async Task<ArtIntervalReport> CreateMonthReport(int year, int month, ArtUser author, CancellationToken token = default)
        {
            // A month outside 1 to 12 throws here; AddMonths rolls the year, so year 2024, month
            // 12 gives 1 Dec 2024 to 1 Jan 2025.
            var from = new DateTime(year, month, 1);
            var to = from.AddMonths(1);
            var receipts = await _dataProvider.GetReceipts(from, to, token).ConfigureAwait(false);
            var refunds = receipts.Where(r => r.IsRefund).ToList();
            // TotalValue includes refunds, while ReceiptCount leaves them out; CashValue is
            // whatever was not paid by card, e.g. total 1000 and card 600 give cash 400.
            var total = receipts.Sum(r => r.TotalValue);
            var card = receipts.Sum(r => r.CardValue);
            // Period is yyyyMM, e.g. 2024 and 3 give 202403, the form that GetExistingPeriods
            // returns.
            var report = new ArtIntervalReport
            {
                Guid = Guid.NewGuid().ToString(),
                Period = year * 100 + month,
                From = from,
                To = to,
                CreateDate = DateTime.Now,
                // Without an author the signed-in user makes the report.
                AuthorGuid = author?.Guid ?? _person?.UserCredentials?.Guid,
                AuthorName = author?.DisplayName,
                ReceiptCount = receipts.Count - refunds.Count,
                RefundCount = refunds.Count,
                TotalValue = total,
                CardValue = card,
                CashValue = total - card,
                RefundValue = refunds.Sum(r => r.TotalValue),
            };
            await _dataProvider.InsertRows(new object[] { report }, token).ConfigureAwait(false);
            return report;
        }
    }
}
