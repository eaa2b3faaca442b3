// Stand-in for the Windows head's Share sheet: prints what it would share.
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Head
{
    public sealed class HeadShare : IShare
    {
        /// <summary>
        /// Only prints the request; MAUI's share opens the system share UI instead.
        /// </summary>
        public Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[share] \"{request.Title}\" text {request.Text} {request.Uri}");
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine($"[share] \"{request.Title}\" file {request.File?.FullPath}");
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareMultipleFilesRequest request)
        {
            Console.WriteLine($"[share] \"{request.Title}\" files {string.Join(", ", request.Files.Select(f => f.FullPath))}");
            return Task.CompletedTask;
        }
    }
}
