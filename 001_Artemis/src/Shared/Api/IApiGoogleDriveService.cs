using Artemis.Shared.Data;

namespace Artemis.Shared.Api
{
    /// <summary>
    /// The backup folder of the connected Google Drive account.
    /// </summary>
    public interface IApiGoogleDriveService
    {
        /// <summary>
        /// Id of the backup folder, created when missing; null when Drive is not reachable.
        /// </summary>
        Task<string> EnsureBackupFolderAsync(CancellationToken ct);

        Task<GoogleDriveFileDto> UploadBackupAsync(string folderId, string zipPath, string fileName, BackupUploadMetadataDto metadata, CancellationToken ct);

        /// <summary>
        /// Keeps the <paramref name="keep"/> newest backups of this device and app, deletes the rest.
        /// </summary>
        Task CleanupBackupsAsync(string folderId, string deviceId, string appIdent, int keep, CancellationToken ct);

        Task<List<GoogleDriveFileDto>> GetBackupsAsync(string folderId, string deviceName, string deviceId, string appIdent, int take, int skip, CancellationToken ct);

        Task<(bool success, BackupUploadMetadataDto meta)> DownloadFileAsync(string fileId, string destPath, CancellationToken ct);
    }
}
