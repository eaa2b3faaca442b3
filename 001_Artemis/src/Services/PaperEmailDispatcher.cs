/*
 * Sends queued outbox e-mails of the paper kind by passing the data provider, the mail sender and
 * that single kind to the shared outbox sender, at most max per call.
 */
using Artemis.Data;

namespace Artemis.Services
{
    public class PaperEmailDispatcher : IPaperEmailDispatcher
    {
        private readonly IArtemisDataProvider _dataProvider;
        private readonly IMailSender _mailSender;

        public PaperEmailDispatcher(IArtemisDataProvider dataProvider, IMailSender mailSender)
        {
            _dataProvider = dataProvider;
            _mailSender = mailSender;
        }

        public Task ProcessPendingAsync(int max, CancellationToken token = default)
            => EmailOutboxSender.SendPendingAsync(_dataProvider, _mailSender, new[] { EmailOutboxItem.KindPaper }, max, token);
    }
}
