// Stand-in for sending e-mail (behind the app's IMailSender): each message kept as an .eml file in a folder.
using Artemis.Services;

namespace Platform.Mail
{
    public sealed class FolderMailSender : IMailSender
    {
        readonly string _root;

        public FolderMailSender(string root) => _root = root;

        public async Task SendAsync(string to, string subject, string body, CancellationToken token = default)
        {
            Directory.CreateDirectory(_root);
            var name = $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}.eml";
            await File.WriteAllTextAsync(Path.Combine(_root, name),
                $"To: {to}\r\nSubject: {subject}\r\nDate: {DateTimeOffset.Now:R}\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n{body}", token);
        }
    }
}
