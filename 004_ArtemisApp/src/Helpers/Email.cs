/*
 * Opens the platform email composer with a subject, body and recipient list, returning true once
 * ComposeAsync completes and false if it throws. The second overload splits an
 * "address?subject=...&body=..." string and passes the decoded parts to the first.
 */
using Microsoft.Maui.ApplicationModel.Communication;

namespace Artemis.App.Helpers;
public class Email
{
    public static async Task<bool> SendEmail(string subject, string body, List<string> recipients)
    {
        try
        {
            var message = new EmailMessage
            {
                Subject = subject,
                Body = body,
                To = recipients,
            };
            await Microsoft.Maui.ApplicationModel.Communication.Email.ComposeAsync(message);
            return true;
        }
        catch (FeatureNotSupportedException)
        {
            // Email is not supported on this device
        }
        catch (Exception)
        {
            // Some other exception occurred
        }
        return false;
    }

    public static async Task<bool> SendEmail(string uri)
    {
        try
        {
            // For a string without '?', IndexOf returns −1, so Substring throws and the catch
            // turns that into false.
            var to = uri.Substring(0, uri.IndexOf('?'));

            var subject = "";
            var body = "";
            foreach (var part in uri.Substring(uri.IndexOf('?') + 1).Split('&'))
            {
                // Prefixes are matched case-sensitively and their values URL-decoded, and a
                // repeated parameter overwrites the earlier one. The offsets 8 and 5 are the
                // lengths of "subject=" and "body=".
                if (part.StartsWith("subject="))
                    subject = System.Net.WebUtility.UrlDecode(part.Substring(8));

                if (part.StartsWith("body="))
                    body = System.Net.WebUtility.UrlDecode(part.Substring(5));
            }

            return await SendEmail(subject, body, new List<string> { to});
        }
        catch (Exception)
        {

        }
        return false;
    }
}
