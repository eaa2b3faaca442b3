/*
 * Formats interval and PLU reports as plain-text e-mails and queues one outbox row for each
 * recipient configured for automatic reports. It can also send the queued rows at once. Pending
 * rows of both report kinds go out through the shared outbox sender. Recipients are read from the
 * global settings each time a report is queued, so a change to the settings applies to the next
 * report.
 */
using System.Text;
using Artemis.Bussiness.Data;
using Artemis.Data;

namespace Artemis.Services
{
    public class ReportEmailDispatcher : IReportEmailDispatcher
    {
        /// <summary>
        /// Both report kinds are handled in one outbox pass, so pending interval and PLU rows go
        /// out together.
        /// </summary>
        private static readonly string[] Kinds = { EmailOutboxItem.KindInterval, EmailOutboxItem.KindPlu };

        private readonly IArtemisDataProvider _dataProvider;
        private readonly IMailSender _mailSender;

        public ReportEmailDispatcher(IArtemisDataProvider dataProvider, IMailSender mailSender)
        {
            _dataProvider = dataProvider;
            _mailSender = mailSender;
        }

        public Task ProcessPendingAsync(int max, CancellationToken token = default)
            => EmailOutboxSender.SendPendingAsync(_dataProvider, _mailSender, Kinds, max, token);

        public Task SendIntervalReportAsync(ArtIntervalReport report, bool sendNow, CancellationToken token = default)
        {
            var body = new StringBuilder()
                .AppendLine($"Interval report {report.From:yyyy-MM}: {report.From:d} - {report.To.AddDays(-1):d}")
                .AppendLine($"Receipts: {report.ReceiptCount}, refunds: {report.RefundCount}")
                .AppendLine($"Total: {report.TotalValue:N2} (card {report.CardValue:N2}, cash {report.CashValue:N2}, refunds {report.RefundValue:N2})")
                .AppendLine($"Made {report.CreateDate:g} by {report.AuthorName}");
            return QueueAsync(EmailOutboxItem.KindInterval, report.Guid, $"Interval report {report.From:yyyy-MM}", body.ToString(), sendNow, token);
        }

        public Task SendPluReportAsync(ArtPluReport report, bool sendNow, CancellationToken token = default)
        {
            var body = new StringBuilder()
                .AppendLine($"PLU report {report.PaperNo}: {report.From:g} - {report.To:g}");
            foreach (var item in report.Items)
                body.AppendLine($"{item.Plu,-8} {item.Name,-30} {item.Quantity,10:N3} {item.TotalValue,12:N2}");
            body.AppendLine($"Total: {report.TotalValue:N2}")
                .AppendLine($"Made {report.CreateDate:g} by {report.AuthorName}");
            return QueueAsync(EmailOutboxItem.KindPlu, report.Guid, $"PLU report {report.PaperNo}", body.ToString(), sendNow, token);
        }

        /// <summary>One e-mail to each recipient of the automatic reports; none without recipients.</summary>
        private async Task QueueAsync(string kind, string sourceGuid, string subject, string body, bool sendNow, CancellationToken token)
        {
            var settings = (await _dataProvider.GetGlobalSettings(token).ConfigureAwait(false))?.RawSettings?.AutoReports;
            // Addresses may be separated by commas, semicolons or spaces. Empty pieces are
            // dropped, so two addresses joined by a comma and a space give two recipients, not
            // three.
            var recipients = (settings?.EmailTo ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (recipients.Length == 0)
                return;
            await _dataProvider.InsertRows(recipients.Select(to => new EmailOutboxItem
            {
                Kind = kind, SourceGuid = sourceGuid, To = to, Subject = subject, Body = body, CreatedAt = DateTime.Now,
            }), token).ConfigureAwait(false);
            // The pass is capped at the number of rows just queued, but it covers any pending
            // interval or PLU rows, so which rows go out depends on the outbox sender.
            if (sendNow)
                await ProcessPendingAsync(recipients.Length, token).ConfigureAwait(false);
        }
    }
}
