// Stand-in for the Windows head's FileSystem: app data and cache folders under the head's data folder, package files beside the program.
using Microsoft.Maui.Storage;

namespace Head
{
    public sealed class HeadFileSystem : IFileSystem
    {
        public HeadFileSystem(string dataFolder)
        {
            AppDataDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "AppData")).FullName;
            CacheDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "Cache")).FullName;
        }

        public string CacheDirectory { get; }
        public string AppDataDirectory { get; }

        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(PackagePath(filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackagePath(filename)));

        static string PackagePath(string filename) =>
            Path.Combine(AppContext.BaseDirectory, filename.Replace('\\', Path.DirectorySeparatorChar));
    }
}
