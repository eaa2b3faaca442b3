using Artemis.Data;

namespace Artemis.Services
{
    /// <summary>
    /// Sends the queued e-mails of the local database and records each result on its row.
    /// </summary>
    public static class EmailOutboxSender
    {
        public static async Task SendPendingAsync(IArtemisDataProvider dataProvider, IMailSender mailSender, string[] kinds, int max, CancellationToken token)
        {
            foreach (var mail in await dataProvider.GetPendingEmails(kinds, max, token).ConfigureAwait(false))
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    await mailSender.SendAsync(mail.To, mail.Subject, mail.Body, token).ConfigureAwait(false);
                    mail.SentAt = DateTime.Now;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Left waiting: the next run tries it again.
                    mail.Attempts++;
                    mail.LastError = ex.Message;
                }
                await dataProvider.UpdateRow(mail, token).ConfigureAwait(false);
            }
        }
    }
}
