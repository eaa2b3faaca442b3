// Stand-in for Google Drive (IApiGoogleDriveService): the backup folder is a folder on disk, each file with its metadata JSON beside it.
using System.Text.Json;
using Artemis.Shared.Api;
using Artemis.Shared.Data;

namespace Platform.Cloud
{
    public sealed class FolderGoogleDriveService : IApiGoogleDriveService
    {
        const string BackupFolder = "Artemis Backups";
        readonly string _root;

        public FolderGoogleDriveService(string root) => _root = root;

        public Task<string> EnsureBackupFolderAsync(CancellationToken ct)
        {
            Directory.CreateDirectory(Path.Combine(_root, BackupFolder));
            // The folder's name doubles as its ID here; Google Drive gives a folder it creates a
            // generated ID.
            return Task.FromResult(BackupFolder);
        }

        public async Task<GoogleDriveFileDto> UploadBackupAsync(string folderId, string zipPath, string fileName, BackupUploadMetadataDto metadata, CancellationToken ct)
        {
            var target = Path.Combine(_root, folderId, fileName);
            // A file of the same name is overwritten and its name becomes its ID, whereas Google
            // Drive keeps same-named files apart under generated IDs.
            File.Copy(zipPath, target, true);
            await File.WriteAllTextAsync(target + ".json", JsonSerializer.Serialize(metadata), ct);
            return new GoogleDriveFileDto { Id = fileName, Name = fileName, CreatedAt = File.GetLastWriteTimeUtc(target + ".json") };
        }

        public Task CleanupBackupsAsync(string folderId, string deviceId, string appIdent, int keep, CancellationToken ct)
        {
            foreach (var file in Files(folderId, null, deviceId, appIdent).Skip(keep))
            {
                File.Delete(Path.Combine(_root, folderId, file.Id));
                File.Delete(Path.Combine(_root, folderId, file.Id + ".json"));
            }
            return Task.CompletedTask;
        }

        public Task<List<GoogleDriveFileDto>> GetBackupsAsync(string folderId, string deviceName, string deviceId, string appIdent, int take, int skip, CancellationToken ct)
            => Task.FromResult(Files(folderId, deviceName, deviceId, appIdent).Skip(skip).Take(take).ToList());

        public async Task<(bool success, BackupUploadMetadataDto meta)> DownloadFileAsync(string fileId, string destPath, CancellationToken ct)
        {
            var source = Path.Combine(_root, BackupFolder, fileId);
            if (!File.Exists(source) || !File.Exists(source + ".json"))
                return (false, null);
            File.Copy(source, destPath, true);
            return (true, JsonSerializer.Deserialize<BackupUploadMetadataDto>(await File.ReadAllTextAsync(source + ".json", ct)));
        }

        /// <summary>The folder's backups matching the filters (null matches all), newest first.</summary>
        IEnumerable<GoogleDriveFileDto> Files(string folderId, string deviceName, string deviceId, string appIdent)
        {
            var folder = Path.Combine(_root, folderId);
            if (!Directory.Exists(folder))
                return Enumerable.Empty<GoogleDriveFileDto>();
            return Directory.GetFiles(folder, "*.json")
                .Select(f => (File: f, Meta: JsonSerializer.Deserialize<BackupUploadMetadataDto>(File.ReadAllText(f))))
                .Where(b => (deviceName == null || b.Meta.Name == deviceName) && (deviceId == null || b.Meta.DeviceId == deviceId) && (appIdent == null || b.Meta.AppIdent == appIdent))
                .Select(b => new GoogleDriveFileDto { Id = Path.GetFileNameWithoutExtension(b.File), Name = Path.GetFileNameWithoutExtension(b.File), CreatedAt = File.GetLastWriteTimeUtc(b.File),
                    DeviceId = b.Meta.DeviceId, AppVersion = b.Meta.AppVersion, SizeBytes = b.Meta.SizeBytes })
                .OrderByDescending(f => f.CreatedAt)
                .ToList();
        }
    }
}
