namespace Artemis.Services
{
    /// <summary>
    /// Sends an e-mail on the venue's behalf.
    /// </summary>
    public interface IMailSender
    {
        Task SendAsync(string to, string subject, string body, CancellationToken token = default);
    }
}
