// Stand-in for the maker's cloud backup API (IApiBackupService): backups kept as ZIP + metadata JSON in a folder.
using System.Text.Json;
using Artemis.Shared.Api;
using Artemis.Shared.Data;
using Callisto.Api.Data.Response;

namespace Platform.Cloud
{
    public sealed class FolderBackupService : IApiBackupService
    {
        readonly string _root;

        public FolderBackupService(string root) => _root = root;

        string Zip(string id) => Path.Combine(_root, id + ".zip");
        string Meta(string id) => Path.Combine(_root, id + ".json");

        public async Task<ApiResponse<BackupUploadResponseDto>> UploadBackupAsync(BackupUploadMetadataDto metadata, Stream content, string fileName, CancellationToken ct)
        {
            var result = new ApiResponse<BackupUploadResponseDto>();
            try
            {
                Directory.CreateDirectory(_root);
                var id = Guid.NewGuid().ToString("N");
                await using (var file = File.Create(Zip(id)))
                    await content.CopyToAsync(file, ct);
                await File.WriteAllTextAsync(Meta(id), JsonSerializer.Serialize(metadata), ct);
                result.Response = new BackupUploadResponseDto { Id = id };
            }
            catch (IOException ex) { result.SetException(ex); }
            return result;
        }

        public async Task<ApiResponse<BackupUploadMetadataDto>> GetBackupMetadataAsync(string backupId, CancellationToken ct)
        {
            var result = new ApiResponse<BackupUploadMetadataDto>();
            try { result.Response = JsonSerializer.Deserialize<BackupUploadMetadataDto>(await File.ReadAllTextAsync(Meta(backupId), ct)); }
            catch (IOException ex) { result.SetException(ex); }
            return result;
        }

        public async Task<(bool success, BackupUploadMetadataDto meta)> DownloadBackupAsync(string backupId, string destPath, CancellationToken ct)
        {
            var meta = (await GetBackupMetadataAsync(backupId, ct)).Response;
            if (meta == null || !File.Exists(Zip(backupId)))
                return (false, null);
            File.Copy(Zip(backupId), destPath, true);
            return (true, meta);
        }

        public Task<ApiResponse<List<BackupMetadataDto>>> GetBackupsAsync(string deviceName, string deviceId, string appIdent, int? take, int? skip, CancellationToken ct)
        {
            var result = new ApiResponse<List<BackupMetadataDto>> { Response = new List<BackupMetadataDto>() };
            if (!Directory.Exists(_root))
                return Task.FromResult(result);
            result.Response = Directory.GetFiles(_root, "*.json")
                .Select(f => (File: f, Meta: JsonSerializer.Deserialize<BackupUploadMetadataDto>(File.ReadAllText(f))))
                .Where(b => (deviceName == null || b.Meta.Name == deviceName) && (deviceId == null || b.Meta.DeviceId == deviceId) && (appIdent == null || b.Meta.AppIdent == appIdent))
                .Select(b => new BackupMetadataDto { Id = Path.GetFileNameWithoutExtension(b.File), Name = b.Meta.Name, DeviceId = b.Meta.DeviceId, AppIdent = b.Meta.AppIdent, CreatedAt = File.GetLastWriteTimeUtc(b.File) })
                .OrderByDescending(b => b.CreatedAt)
                .Skip(skip ?? 0).Take(take ?? int.MaxValue)
                .ToList();
            return Task.FromResult(result);
        }

        public Task DeleteBackupAsync(string backupId, CancellationToken ct)
        {
            File.Delete(Zip(backupId));
            File.Delete(Meta(backupId));
            return Task.CompletedTask;
        }
    }
}
