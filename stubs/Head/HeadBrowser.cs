// Stand-in for the Windows head's Browser: prints the address it would open.
using Microsoft.Maui.ApplicationModel;

namespace Head
{
    public sealed class HeadBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Console.WriteLine("[browser] would open " + uri);
            return Task.FromResult(true);
        }
    }
}
