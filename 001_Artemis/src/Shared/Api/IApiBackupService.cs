using Artemis.Shared.Data;
using Callisto.Api.Data.Response;

namespace Artemis.Shared.Api
{
    /// <summary>
    /// The cloud store of database backups: upload, list, metadata, download and delete.
    /// </summary>
    public interface IApiBackupService
    {
        Task<ApiResponse<BackupUploadMetadataDto>> GetBackupMetadataAsync(string backupId, CancellationToken ct);

        Task<ApiResponse<BackupUploadResponseDto>> UploadBackupAsync(BackupUploadMetadataDto metadata, Stream content, string fileName, CancellationToken ct);

        /// <summary>
        /// Writes the backup's ZIP to <paramref name="destPath"/>; false when it could not be had.
        /// </summary>
        Task<(bool success, BackupUploadMetadataDto meta)> DownloadBackupAsync(string backupId, string destPath, CancellationToken ct);

        /// <summary>
        /// Backups newest first; a null filter does not filter.
        /// </summary>
        Task<ApiResponse<List<BackupMetadataDto>>> GetBackupsAsync(string deviceName, string deviceId, string appIdent, int? take, int? skip, CancellationToken ct);

        Task DeleteBackupAsync(string backupId, CancellationToken ct);
    }
}
