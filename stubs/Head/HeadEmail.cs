// Stand-in for the Windows head's Email: prints the message it would hand to the mail program.
using Microsoft.Maui.ApplicationModel.Communication;

namespace Head
{
    public sealed class HeadEmail : IEmail
    {
        public bool IsComposeSupported => true;

        public Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine("[email] would compose to " + string.Join(", ", message?.To ?? new List<string>())
                + " subject \"" + message?.Subject + "\"" + $" ({message?.Attachments?.Count ?? 0} attachments)");
            if (!string.IsNullOrEmpty(message?.Body)) Console.WriteLine("[email] " + message.Body);
            return Task.CompletedTask;
        }
    }
}
