using Artemis.Services;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Artemis.App.Helpers;

/// <summary>
/// Shares files via the system share-sheet — writes the file to the
/// app's cache directory inside a fixed subfolder and hands it off
/// to the platform exporter.
/// </summary>
public sealed class ShareFileService : IShareFileService
{
    /// <summary>Subdirectory under the app cache dir the shared
    /// files get written into before sharing.</summary>
    private const string ShareSubDir = "share";

    /// <summary>
    /// Publishes the given content as a shareable file. The cache
    /// file is overwritten each call.
    /// </summary>
    /// <param name="fileName">Bare file name; the directory comes from the platform.</param>
    /// <param name="content">Already-built text payload.</param>
    /// <param name="encoding">UTF-8 default or Windows-1250.</param>
    /// <param name="title">Optional share-sheet title.</param>
    /// <param name="token">Cooperative cancellation forwarded to
    /// the file write.</param>
    /// <returns><c>true</c> when the share request completes.</returns>
    public async Task<bool> ShareTextFileAsync(string fileName, string content, ShareFileEncoding encoding, string? title = null, CancellationToken token = default)
    {
        string shareDir = Path.Combine(FileSystem.CacheDirectory, ShareSubDir);
        Directory.CreateDirectory(shareDir);
        // A file with the same name from an earlier call is overwritten.
        string filePath = Path.Combine(shareDir, fileName);

        // On .NET, GetEncoding(1250) throws unless a code-pages encoding provider has been
        // registered. UTF-8 is written without a byte-order mark.
        System.Text.Encoding writeEncoding = encoding == ShareFileEncoding.Win1250
            ? System.Text.Encoding.GetEncoding(1250)
            : new System.Text.UTF8Encoding(false);

        // After ConfigureAwait(false) the code may continue off the main thread, so the share
        // request is marshalled back to it.
        await File.WriteAllTextAsync(filePath, content, writeEncoding, token).ConfigureAwait(false);

        // Share() must run on main thread for the platform picker.
        await MainThread.InvokeOnMainThreadAsync(() =>
            Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = title ?? fileName,
                File = new ShareFile(filePath),
            })
        ).ConfigureAwait(false);

        // Returns true whenever nothing threw. Whether the user completed or dismissed the share
        // sheet is not checked.
        return true;
    }
}
