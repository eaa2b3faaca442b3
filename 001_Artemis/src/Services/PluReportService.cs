/*
 * Builds and stores a PLU report for all sales since the previous report. It reads the last
 * report, fetches the receipts and receipt items from that report's end up to now, numbers the new
 * report after the last one, and sums the items per PLU and name. It then inserts the report and
 * its items in one call. A message exception is thrown when the window holds no receipts, and
 * nothing is written.
 */
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Shared.Api;
using Tools;

namespace Artemis.Services
{
    public class PluReportService : IPluReportService
    {
        private readonly IArtemisDataProvider _dataProvider;
        private readonly IAuthPerson _person;

        public PluReportService(IArtemisDataProvider dataProvider, IAuthPerson person)
        {
            _dataProvider = dataProvider;
            _person = person;
        }

        public async Task<ArtPluReport> CreatePluReport(ArtUser author, CancellationToken token = default)
        {
            var last = await _dataProvider.GetLastPluReport(token).ConfigureAwait(false);
            // With no earlier report the window starts at DateTime.MinValue, so every receipt up
            // to now is counted.
            var from = last?.To ?? DateTime.MinValue;
            var to = DateTime.Now;
            var receipts = await _dataProvider.GetReceipts(from, to, token).ConfigureAwait(false);
            if (receipts.Count == 0)
                throw new MessageException("There are no sales since the last PLU report.");

            var report = new ArtPluReport
            {
                Guid = Guid.NewGuid().ToString(),
                PaperNo = "PLU-" + (ParseNumber(last?.PaperNo) + 1).ToString("D4"),
                CreateDate = to,
                From = last?.To ?? receipts.Min(r => r.CreateDate),
                To = to,
                // Without an author the signed-in user makes the report.
                AuthorGuid = author?.Guid ?? _person?.UserCredentials?.Guid,
                AuthorName = author?.DisplayName,
                TotalValue = receipts.Sum(r => r.TotalValue),
            };
            var items = await _dataProvider.GetReceiptItems(from, to, token).ConfigureAwait(false);
            report.Items = items.GroupBy(i => (i.Plu, i.Name)).OrderBy(g => g.Key.Plu)
                .Select(g => new ArtPluReportItem { ReportGuid = report.Guid, Plu = g.Key.Plu, Name = g.Key.Name, Quantity = g.Sum(i => i.Quantity), TotalValue = g.Sum(i => i.TotalValue) })
                .ToList();
            // The report row goes first, ahead of its items, in the same insert.
            await _dataProvider.InsertRows(report.Items.Prepend<object>(report), token).ConfigureAwait(false);
            return report;
        }

        /// <summary>
        /// Parses the text after the last hyphen, or the whole string when there is no hyphen; null
        /// or non-numeric text gives 0.
        /// </summary>
        private static int ParseNumber(string paperNo)
            => int.TryParse(paperNo?.Substring(paperNo.LastIndexOf('-') + 1), out var number) ? number : 0;
    }
}
