// Stand-in for the Windows head's Launcher: prints the address or file it would open.
using Microsoft.Maui.ApplicationModel;

namespace Head
{
    public sealed class HeadLauncher : ILauncher
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri)
        {
            Console.WriteLine("[launcher] would open " + uri);
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine("[launcher] would open file " + request?.File?.FullPath);
            return Task.FromResult(true);
        }

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }
}
