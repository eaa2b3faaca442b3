/*
 * Backup contract the backup jobs call: BackupToCloudAsync for the cloud job and
 * BackupToLocalAsync for the local one. Backups report through an IProgress<ProgressInfo> and stop
 * on the token. Restores take a cloud backup id, a Google Drive file id or a zip path, and accept
 * a null progress. Listings page with take and skip counts and optional device filters.
 */
using Artemis.Data;
using Artemis.Shared.Data;

namespace Artemis.App.Services;

/// <summary>
/// Backups of the active tenant's database and settings to a local folder, the cloud and Google
/// Drive, and restores from them.
/// </summary>
public interface IBackupDataService
{
    Task<BackupRestorePreview?> GetCloudApiRestorePreviewAsync(string backupId, CancellationToken ct);
    /// <summary>
    /// forceIncludeLogs defaults to false; BackupCloudDataJob passes true only when its run data
    /// asks for it.
    /// </summary>
    Task<BackupUploadResponseDto> BackupToCloudAsync(IProgress<ProgressInfo> progress, CancellationToken ct, bool forceIncludeLogs = false);
    /// <summary>
    /// The local job passes Settings.LocalBackupKeepCount as keepCount.
    /// </summary>
    Task BackupToLocalAsync(string destFolderPath, int keepCount, IProgress<ProgressInfo> progress, CancellationToken ct);
    Task BackupToGoogleDriveAsync(int keepCount, IProgress<ProgressInfo> progress, CancellationToken ct);
    Task RestoreFromCloudAsync(string backupId, IProgress<ProgressInfo>? progress, CancellationToken ct);
    Task<IReadOnlyList<BackupMetadataDto>> ListCloudApiBackupsAsync(int take, int skip, string? filterDeviceId = null, string? filterDeviceName = null, CancellationToken ct = default);
    Task<IReadOnlyList<GoogleDriveFileDto>> ListGoogleDriveBackupsAsync(int takeCount, int skipCount = 0, string? filterAppIdent = null, string? filterDeviceId = null, string? filterDeviceName = null, CancellationToken ct = default);
    Task RestoreFromGoogleDriveAsync(string fileId, IProgress<ProgressInfo>? progress, CancellationToken ct);
    Task RestoreFromZipAsync(string zipFilePath, IProgress<ProgressInfo>? progress, CancellationToken ct);
}
