/*
 * Builds and restores backup archives of the local SQLite database, together with a whitelisted
 * settings export, the tenant registry file, the sarah settings file and optional log files.
 * Archives go to a caller-chosen folder, a cloud backup API or a Google Drive folder. Each backup
 * path empties a cache temp folder and calls CreateBackupZipAsync, which takes a VACUUM INTO copy
 * and packs it with a manifest; the path then uploads or copies the ZIP, records
 * Settings.LastBackupAt and may prune older backups. Each restore path places a ZIP in a separate
 * restore temp folder and hands it to ApplyZipRestoreAsync. That method extracts the ZIP, checks
 * the manifest with the same ValidateMetadataForRestore rules the preview uses, swaps the database
 * file while keeping a snapshot for rollback, runs integrity_check and then applies settings. Temp
 * folders are deleted in finally blocks, and the public methods let OperationCanceledException
 * pass through without logging it as a failure.
 */
using Artemis.App.Helpers;
using Artemis.Data;
using Artemis.Services;
using Artemis.Shared.Api;
using Artemis.Shared.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace Artemis.App.Services;

/// <summary>
/// Implementačná vrstva pre prácu s lokálnou + cloudovou zálohou databázy.
///
/// Scenár zálohy (cloud):
/// 1) Skopíruj lokálnu SQLite DB (VACUUM INTO)
/// 2) Zip s manifestom (name, deviceId, appIdent, appVersion, schemaVersion, createdAt); sha256 a sizeBytes idú v metadátach
/// 3) Upload cez IApiBackupService
///
/// Scenár restore (cloud):
/// 1) Stiahne ZIP: data + settings + manifest
/// 2) Verifikuje SHA256 a blokuje ak DB schemaVersion je novšie než aktuálne
/// 3) Vypne pripojenie na lokálnu DB, nahradí súbor a overí integritu
///
/// Scenár lokálnej zálohy:
/// - cieľový adresár zadáva volajúci
/// - rotácia podľa keepCount (keď backup z rôznych dní → najstarší deň sa premaže)
/// </summary>
internal sealed class BackupDataService : IBackupDataService
{
    /// <summary>
    /// Cache subfolder in which all three backup methods build the ZIP; each method empties it
    /// before building and deletes it again in its finally block.
    /// </summary>
    private const string TempBackupDir = "backup_temp";
    /// <summary>
    /// Cache subfolder shared by the three restore methods; ApplyZipRestoreAsync extracts into an
    /// "extracted" folder next to the ZIP, so extraction also happens inside this folder.
    /// </summary>
    private const string TempRestoreDir = "restore_temp";
    /// <summary>
    /// Fixed name for the downloaded or copied ZIP inside the restore folder, whatever the source
    /// file was called.
    /// </summary>
    private const string TempRestoreFile = "restore_temp.zip";
    /// <summary>
    /// Manifest entry at the ZIP root; restore refuses a ZIP without it.
    /// </summary>
    private const string ManifestFileName = "manifest.json";
    /// <summary>
    /// Placeholders are the sanitized app ident, the sanitized device id and a UTC timestamp; the
    /// "backup." prefix and ".zip" suffix are what the "backup.*.zip" pattern in
    /// CleanupOldLocalBackups matches.
    /// </summary>
    private const string ZipFileNameFormat = "backup.{0}.{1}.{2}.zip";
    /// <summary>
    /// Filled with Settings.AppIdent; the file lives in LogTools.LogDir and is copied unchanged to
    /// the ZIP root and back on restore.
    /// </summary>
    private const string SettingsSarahFileNameFormat = "setting.sarah.{0}.json";
    /// <summary>
    /// Name of the whitelisted settings export, written at backup and read by ApplySettings on
    /// restore.
    /// </summary>
    private const string SettingsFileName = "settings.json";
    /// <summary>
    /// Name of the tenant registry copy, used at the ZIP root and read by ApplyTenantProfile on
    /// restore.
    /// </summary>
    private const string TenantsFileName = "art_tenants.json";

    /// <summary>
    /// Logy sa pribaľujú ako ploché <c>.log</c> súbory pod podpriečinok <c>logs/</c> v ZIP-e.
    /// Restore ich ignoruje — logy sú diagnostika, nie provozné dáta.
    /// </summary>
    private const string LogsZipFolder = "logs";

    /// <summary>
    /// Aktuálna verzia schémy DB pouzívaná pri backupe. Po každej migrácii ju zvýš
    /// (manifest sa pri restore porovnáva s touto konštantou).
    /// </summary>
    private const int DbSchemaVersion = ArtemisDataProvider.DbSchemaVersion;

    /// <summary>
    /// _config supplies DeviceId and AppIdent, which drive file names, metadata and cleanup
    /// filters; _dataProvider is used only to close database connections before a restore swaps the
    /// file.
    /// </summary>
    private readonly ILogger<BackupDataService> _logger;
    private readonly IApiBackupService _backupApi;
    private readonly IApiConfigBaseProvider _config;
    private readonly IApiGoogleDriveService _driveService;
    private readonly IArtemisDataProvider _dataProvider;

    public BackupDataService(
        ILogger<BackupDataService> logger,
        IApiBackupService backupApi,
        IApiConfigBaseProvider config,
        IApiGoogleDriveService driveService,
        IArtemisDataProvider dataProvider)
    {
        _logger = logger;
        _backupApi = backupApi;
        _config = config;
        _driveService = driveService;
        _dataProvider = dataProvider;
    }

    #region Cloud API

    /// <summary>
    /// Načíta metadáta zálohy z cloud API a vráti náhľad s problémami, ktoré by restore spôsobil.
    /// </summary>
    public async Task<BackupRestorePreview?> GetCloudApiRestorePreviewAsync(string backupId, CancellationToken ct)
    {
        // Returns null only when the API result or its Response is missing; any other exception is
        // logged and rethrown, so callers see both outcomes.
        try
        {
            // ?.Response unwraps the API result, so a null result and a null payload both end up
            // as a null backup.
            var backup = (await _backupApi.GetBackupMetadataAsync(backupId, ct).ConfigureAwait(false))?.Response;

            if (backup is null)
            {
                _logger.LogError("GetRestorePreviewAsync: cannot fetch metadata for backupId={Id}",
                    backupId);
                return null;
            }

            // Issues are only reported here and nothing is blocked; the restore methods instead
            // throw on the first Error-severity issue.
            var issues = ValidateMetadataForRestore(backup);


            return new BackupRestorePreview
            {
                Metadata = backup,
                Issues = issues,
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "GetRestorePreviewAsync failed for backupId={Id}", backupId);
            throw;
        }
    }

    /// <summary>
    /// Spolocna validácia metadát pred restore pre ľubovoľný zdroj zálohy.
    /// </summary>
    private List<BackupRestoreIssue> ValidateMetadataForRestore(BackupUploadMetadataDto meta)
    {
        // Shared by the preview, the cloud and Drive restores and the manifest check in
        // ApplyZipRestoreAsync. Only a schema newer than this build is an Error; every other
        // finding is a Warning. Example: if this build's version were 4, a backup with 5 yields
        // SchemaTooNew, 3 yields SchemaOlder and 4 yields nothing.
        var issues = new List<BackupRestoreIssue>();

        // schema - zlyhať keď záloha je novšia než ja
        if (meta.DbSchemaVersion > DbSchemaVersion)
        {
            issues.Add(new BackupRestoreIssue
            {
                Severity = BackupRestoreIssueSeverity.Error,
                Code = "SchemaTooNew",
                Message = string.Format(
                    global::Artemis.App.Properties.AppResources.RestoreErrorSchemaIncompatible,
                    meta.DbSchemaVersion,
                    DbSchemaVersion),
            });
        }
        else if (meta.DbSchemaVersion < DbSchemaVersion)
        {
            issues.Add(new BackupRestoreIssue
            {
                Severity = BackupRestoreIssueSeverity.Warning,
                Code = "SchemaOlder",
                Message = string.Format(
                    global::Artemis.App.Properties.AppResources.RestoreIssueSchemaOlder,
                    meta.DbSchemaVersion,
                    DbSchemaVersion),
            });
        }



        // deviceId - Restore zalohy ineho zariadenia
        // Pri danom nesúlade sa pýta užívateľa (warning, nie error)
        var myDeviceId = _config.DeviceId;
        // Both ids must be non-blank for a comparison, so a backup or a device without an id
        // produces no warning; the comparison is case-sensitive, while CleanupOldCloudBackups
        // filters case-insensitively.
        if (!string.IsNullOrWhiteSpace(meta.DeviceId)
            && !string.IsNullOrWhiteSpace(myDeviceId)
            && !string.Equals(meta.DeviceId, myDeviceId, StringComparison.InvariantCulture))
        {
            issues.Add(new BackupRestoreIssue
            {
                Severity = BackupRestoreIssueSeverity.Warning,
                Code = "DeviceIdMismatch",
                Message = string.Format(
                    global::Artemis.App.Properties.AppResources.RestoreIssueDeviceIdMismatch,
                    meta.DeviceId,
                    myDeviceId),
            });
        }
        // Meno - porovnaj s aktualnym z local settings
        //   Iný DeviceName v zalohe -> warning(explicitná informácia)
        var myDeviceName = Settings.DeviceName ?? string.Empty;
        // Name carries Settings.DeviceName from the backing device; the same blank-skipping rule
        // as for the device id applies.
        if (!string.IsNullOrWhiteSpace(meta.Name)
            && !string.IsNullOrWhiteSpace(myDeviceName)
            && !string.Equals(meta.Name, myDeviceName, StringComparison.InvariantCulture))
        {
            issues.Add(new BackupRestoreIssue
            {
                Severity = BackupRestoreIssueSeverity.Warning,
                Code = "DeviceNameMismatch",
                Message = string.Format(
                    global::Artemis.App.Properties.AppResources.RestoreIssueDeviceNameMismatch,
                    meta.Name,
                    myDeviceName),
            });
        }


        // AppVersion do info 
        var currentAppVersion = Microsoft.Maui.ApplicationModel.AppInfo.VersionString
            + "." + Microsoft.Maui.ApplicationModel.AppInfo.BuildString;
        // Both sides are built as VersionString + "." + BuildString, and any textual difference
        // becomes a warning with no newer/older ordering; only the backup side needs a blank
        // check, because the current string always contains at least the dot.
        if (!string.IsNullOrWhiteSpace(meta.AppVersion)
            && !string.Equals(meta.AppVersion, currentAppVersion, StringComparison.InvariantCulture))
        {
            issues.Add(new BackupRestoreIssue
            {
                Severity = BackupRestoreIssueSeverity.Warning,
                Code = "AppVersionMismatch",
                Message = string.Format(
                    global::Artemis.App.Properties.AppResources.RestoreIssueAppVersionMismatch,
                    meta.AppVersion,
                    currentAppVersion),
            });
        }

        return issues;
    }

    /// <summary>
    /// Vytvorí backup DB a uploadne na API.
    /// Progress ukazuje krok prípravy, kopírovania, pack a upload.
    /// </summary>
    public async Task<BackupUploadResponseDto> BackupToCloudAsync(
        IProgress<ProgressInfo> progress,
        CancellationToken ct,
        bool forceIncludeLogs = false)
    {
        // Step plan out of 5: step 1 here, steps 2–4 inside CreateBackupZipAsync (stepOffset 1
        // plus 1, 2 and 3), and step 5 for the upload.
        var tempDir = Path.Combine(FileSystem.CacheDirectory, TempBackupDir);
        try
        {
            progress.ReportStep(1, 5, global::Artemis.App.Properties.AppResources.BackupProgressPrepare);
            // Removes leftovers from an earlier interrupted run before recreating the folder, so
            // the VACUUM INTO target and the ZIP path start out absent.
            TryCleanDir(tempDir);
            Directory.CreateDirectory(tempDir);

            // Hash and size describe the finished ZIP and travel only in the upload metadata; the
            // manifest cannot carry them because it sits inside the hashed archive.
            var (zipPath, zipFileName, sha256, sizeBytes) = await CreateBackupZipAsync(
                tempDir, progress, stepOffset: 1, totalSteps: 5, ct, forceIncludeLogs).ConfigureAwait(false);


            progress.ReportStep(5, 5, global::Artemis.App.Properties.AppResources.BackupProgressUpload);
            var deviceId = _config.DeviceId;
            // Same version format that ValidateMetadataForRestore compares against, so a restore
            // on the same build raises no AppVersionMismatch.
            var appVersion = Microsoft.Maui.ApplicationModel.AppInfo.VersionString + "." + Microsoft.Maui.ApplicationModel.AppInfo.BuildString;

            var metadata = new BackupUploadMetadataDto
            {
                // Name: uživateľom pomenované zariadenie.
                Name = Settings.DeviceName,
                DeviceId = deviceId,
                AppIdent = _config.AppIdent,
                AppVersion = appVersion,
                DbSchemaVersion = DbSchemaVersion,
                Sha256 = sha256,
                SizeBytes = sizeBytes,
            };


            // upload súboru so streamom + metadatami
            await using var fs = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // The read stream is declared with await using inside the try block, so it is disposed
            // when that block ends, before the finally block deletes the folder holding the ZIP.
            var uploadResult = await _backupApi.UploadBackupAsync(
                metadata,
                fs,
                zipFileName,
                ct).ConfigureAwait(false);

            // A missing Response counts as failure; IsOffline == true selects the offline text and
            // anything else the generic upload text, which becomes the exception message.
            if (uploadResult?.Response == null)
            {
                var errorMessage = uploadResult?.IsOffline == true
                    ? global::Artemis.App.Properties.AppResources.BackupErrorOffline
                    : global::Artemis.App.Properties.AppResources.BackupErrorUpload;
                _logger.LogError("Backup upload failed: offline={Offline}", uploadResult?.IsOffline);
                throw new InvalidOperationException(errorMessage);
            }


            // Set only after a successful upload; a later cleanup problem does not undo it.
            Settings.LastBackupAt = DateTime.UtcNow;
            _logger.LogInformation("Backup uploaded successfully. Id={Id}", uploadResult.Response?.Id);


            progress.Report(global::Artemis.App.Properties.AppResources.BackupProgressDone);
            // Cloud retention reuses the local keep-count setting clamped to 1..10: 0 or a
            // negative value becomes 1 and 25 becomes 10, so the cloud cleanup never runs with a
            // keep count of zero.
            var maxBackups = Math.Clamp(Settings.LocalBackupKeepCount, 1, 10);
            // CleanupOldCloudBackups catches and logs its own errors, so a failed prune does not
            // turn a successful upload into an exception.
            await CleanupOldCloudBackups(maxBackups, ct).ConfigureAwait(false);

            return uploadResult.Response;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "BackupAsync failed");
            throw;
        }
        finally
        {
            TryCleanDir(tempDir);
        }
    }

    #endregion

    #region Local file system

    /// <summary>
    /// Copies a fresh backup ZIP into destFolderPath under its generated name and optionally
    /// rotates that folder; the hash and size returned by CreateBackupZipAsync are discarded
    /// because no metadata is sent anywhere.
    /// </summary>
    public async Task BackupToLocalAsync(
        string destFolderPath,
        int keepCount,
        IProgress<ProgressInfo> progress,
        CancellationToken ct)
    {
        var tempDir = Path.Combine(FileSystem.CacheDirectory, TempBackupDir);
        try
        {
            progress.ReportStep(1, 5, global::Artemis.App.Properties.AppResources.BackupProgressPrepare);
            TryCleanDir(tempDir);
            Directory.CreateDirectory(tempDir);

            var (zipTempPath, zipFileName, _, _) = await CreateBackupZipAsync(
                tempDir, progress, stepOffset: 1, totalSteps: 5, ct).ConfigureAwait(false);

            progress.ReportStep(5, 5, global::Artemis.App.Properties.AppResources.BackupProgressCopy);


            // Creates the destination folder, including missing parents, and does nothing if it
            // already exists.
            Directory.CreateDirectory(destFolderPath);
            var destPath = Path.Combine(destFolderPath, zipFileName);

            // Copies rather than moves, so the temp source stays where the finally block removes
            // it; an existing file with the same name is overwritten.
            await CopyFileAsync(zipTempPath, destPath, ct).ConfigureAwait(false);


            Settings.LastBackupAt = DateTime.UtcNow;

            _logger.LogInformation("BackupToLocalAsync done. DestPath={Path}", destPath);


            progress.Report(global::Artemis.App.Properties.AppResources.BackupProgressDone);
            // A keepCount of 0 or less disables rotation; otherwise the count is of distinct days,
            // not of files (see CleanupOldLocalBackups).
            if (keepCount > 0)
            {
                _logger.LogInformation("BackupToLocalAsync cleaning up old backups. KeepCount={KeepCount}", keepCount);
                progress.Report(global::Artemis.App.Properties.AppResources.BackupProgressCleanup);
                CleanupOldLocalBackups(destFolderPath, keepCount);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "BackupToLocalAsync failed");
            throw;
        }
        finally
        {
            TryCleanDir(tempDir);
        }
    }

    /// <summary>
    /// Six-step variant: 1 prepare, 2–4 inside CreateBackupZipAsync, 5 resolving the Drive backup
    /// folder and 6 uploading; the folder id is resolved again by the cleanup afterwards.
    /// </summary>
    public async Task BackupToGoogleDriveAsync(
        int keepCount,
        IProgress<ProgressInfo> progress,
        CancellationToken ct)
    {
        var tempDir = Path.Combine(FileSystem.CacheDirectory, TempBackupDir);
        try
        {
            progress.ReportStep(1, 6, global::Artemis.App.Properties.AppResources.BackupProgressPrepare);
            TryCleanDir(tempDir);
            Directory.CreateDirectory(tempDir);

            var (zipPath, zipFileName, sha256, sizeBytes) = await CreateBackupZipAsync(
                tempDir, progress, stepOffset: 1, totalSteps: 6, ct).ConfigureAwait(false);

            var deviceId = _config.DeviceId;
            var appVersion = Microsoft.Maui.ApplicationModel.AppInfo.VersionString
                + "." + Microsoft.Maui.ApplicationModel.AppInfo.BuildString;

            var metadata = new BackupUploadMetadataDto
            {
                Name = Settings.DeviceName,
                DeviceId = deviceId,
                AppIdent = _config.AppIdent,
                AppVersion = appVersion,
                DbSchemaVersion = DbSchemaVersion,
                Sha256 = sha256,
                SizeBytes = sizeBytes,
            };

            // STEP 5: ensure backup folder + upload
            progress.ReportStep(5, 6, global::Artemis.App.Properties.AppResources.BackupProgressPrepare);
            var folderId = await _driveService.EnsureBackupFolderAsync(ct).ConfigureAwait(false);
            // A null or empty folder id aborts with the generic upload error before anything is
            // sent.
            if (string.IsNullOrEmpty(folderId))
            {
                _logger.LogError("BackupToGoogleDriveAsync: nepodarilo sa získať/vytvoriť backup priečinok v Google Drive");
                throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.BackupErrorUpload);
            }

            progress.ReportStep(6, 6, global::Artemis.App.Properties.AppResources.BackupProgressUpload);
            var uploaded = await _driveService.UploadBackupAsync(
                folderId,
                zipPath,
                zipFileName,
                metadata,
                ct).ConfigureAwait(false);

            // A null result means the upload failed; LastBackupAt stays unchanged in that case.
            if (uploaded is null)
            {
                _logger.LogError("BackupToGoogleDriveAsync: upload do Google Drive zlyhal");
                throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.BackupErrorUpload);
            }

            Settings.LastBackupAt = DateTime.UtcNow;
            _logger.LogInformation(
                "BackupToGoogleDriveAsync: záloha nahraná. DriveFileId={Id}",
                uploaded.Id);

            progress.Report(global::Artemis.App.Properties.AppResources.BackupProgressDone);

            // A keepCount of 0 or less skips cleanup; unlike the cloud API path, no clamp is
            // applied here.
            if (keepCount > 0)
            {
                _logger.LogInformation(
                    "BackupToGoogleDriveAsync cleaning up old backups. KeepCount={KeepCount}",
                    keepCount);
                progress.Report(global::Artemis.App.Properties.AppResources.BackupProgressCleanup);
                await CleanupOldGoogleDriveBackups(keepCount, ct).ConfigureAwait(false);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "BackupToGoogleDriveAsync failed");
            throw;
        }
        finally
        {
            TryCleanDir(tempDir);
        }
    }

    /// <summary>
    /// Cleanup starých záloh v Google Drive — ponechá keepCount najnovších záloh
    /// tohto zariadenia a aplikácie, ostatné zmaže.
    /// </summary>
    private async Task CleanupOldGoogleDriveBackups(
        int keepCount,
        CancellationToken ct)
    {
        // Best effort: every exception except cancellation is logged as a warning and swallowed,
        // so the backup that triggered it still succeeds. The keep count, device id and app ident
        // are passed on to _driveService.CleanupBackupsAsync.
        try
        {
            var folderId = await _driveService.EnsureBackupFolderAsync(ct).ConfigureAwait(false);
            if (string.IsNullOrEmpty(folderId))
            {
                _logger.LogWarning("CleanupOldGoogleDriveBackups: priečinok v Google Drive nie je dostupný");
                return;
            }

            var deviceId = _config.DeviceId;
            var appIdent = _config.AppIdent;

            await _driveService.CleanupBackupsAsync(
                folderId,
                deviceId,
                appIdent,
                keepCount,
                ct).ConfigureAwait(false);

            _logger.LogInformation(
                "CleanupOldGoogleDriveBackups: cleanup hotový. KeepCount={KeepCount}",
                keepCount);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "CleanupOldGoogleDriveBackups failed");
        }
    }

    /// <summary>
    /// Zostaví metadáta pre backup a zabalí DB do ZIP.
    /// </summary>
    private async Task<(string ZipPath, string ZipFileName, string Sha256, long SizeBytes)> CreateBackupZipAsync(
        string tempDir,
        IProgress<ProgressInfo>? progress,
        int stepOffset,
        int totalSteps,
        CancellationToken ct,
        bool forceIncludeLogs = false)
    {
        // Works in tempDir, which callers have just emptied. The DB copy, settings, tenant
        // registry, sarah file and logs are staged first; the manifest then records whether logs
        // were included and how many were copied; only then is everything packed and hashed.
        // Returns the ZIP path, its file name, the lowercase hex SHA-256 and the byte length.
        var deviceId = _config.DeviceId;
        // A null AppIdent becomes "local" here, which affects the file name and manifest only;
        // callers build upload metadata from _config.AppIdent directly.
        var appIdent = _config.AppIdent ?? "local";
        var appVersion = Microsoft.Maui.ApplicationModel.AppInfo.VersionString
            + "." + Microsoft.Maui.ApplicationModel.AppInfo.BuildString;
        
        // Name: uživateľom pomenované zariadenie z local settings.
        var name = Settings.DeviceName;

        // Example: app ident "pos" and device id "a/b" give "backup.pos.a_b.<14-digit UTC
        // timestamp>.zip"; an empty device id leaves two dots in a row.
        var zipFileName = string.Format(ZipFileNameFormat,
            SanitizeFileNamePart(appIdent),
            SanitizeFileNamePart(deviceId),
            DateTime.UtcNow.ToString("yyyyMMddHHmmss"));

        var dbPath = GetDatabasePath();
        var manifestPath = Path.Combine(tempDir, ManifestFileName);
        var zipPath = Path.Combine(tempDir, zipFileName);

        // 1) kopia DB cez hot backup (VACUUM INTO)
        ct.ThrowIfCancellationRequested();
        // With stepOffset 1 and totalSteps 5 this reports 2/5, and the later calls report 3/5 and
        // 4/5.
        progress.ReportStep(stepOffset + 1, totalSteps, global::Artemis.App.Properties.AppResources.BackupProgressDb);
        // The copy keeps the live database's file name, which is the entry name
        // ApplyZipRestoreAsync looks for on restore.
        var backupDbPath = Path.Combine(tempDir, Path.GetFileName(dbPath));
        // Throws FileNotFoundException when no local database exists, which aborts the whole
        // backup.
        await HotBackupDatabaseAsync(dbPath, backupDbPath, ct).ConfigureAwait(false);

        // 2) kopia nastavenia (whitelist KnownSettings)
        ct.ThrowIfCancellationRequested();
        progress.ReportStep(stepOffset + 2, totalSteps, global::Artemis.App.Properties.AppResources.BackupProgressSettings);
        var backupSettingsPath = Path.Combine(tempDir, SettingsFileName);
        // Writes only the whitelisted keys; a key whose getter throws is left out.
        ExportSettings(backupSettingsPath);

        // 2b) kopia registra prevádzok (multi-tenant) — bez neho by po obnove chýbal
        // profil prevádzky a prevádzka by sa ocitla v karanténe
        var backupTenantsPath = Path.Combine(tempDir, TenantsFileName);
        // A missing registry or a failed copy is only logged; the ZIP then lacks the entry and
        // restore skips ApplyTenantProfile.
        TryCopyTenantsRegistry(backupTenantsPath);

        // 2c) sarah nastavenia (setting.sarah) - konfigurácia lokálneho termínálu
        var settingsSarahFile = string.Format(SettingsSarahFileNameFormat, Settings.AppIdent);
        var settingsSarahPathBackup = Path.Combine(tempDir, settingsSarahFile);
        // The sarah settings file sits in the log folder but is a .json, so the *.log filter in
        // CollectLogsForBackup never picks it up as a log.
        var settingsSarahPath = Path.Combine(LogTools.LogDir, settingsSarahFile);
        if (File.Exists(settingsSarahPath))
        {
            File.Copy(settingsSarahPath, settingsSarahPathBackup, overwrite: true);
        }

        // 3) logy - len keď je explicitne zohľadnené (forceIncludeLogs alebo Settings.BackupIncludeLogs=true)
        //    logy rastú a sú prevažne diagnostický nástroj, nie provozné dáta.
        var includeLogs = forceIncludeLogs || Settings.BackupIncludeLogs;
        var logsTempDir = Path.Combine(tempDir, LogsZipFolder);
        // Stays 0 when logs are off or when no file could be copied; the manifest then says
        // includesLogs true with logFilesCount 0.
        var logFilesCount = includeLogs
            ? CollectLogsForBackup(logsTempDir)
            : 0;

        // 4) manifest (vrátane IncludesLogs + LogFilesCount)
        var manifest = new
        {
            name = name,
            appIdent = appIdent,
            deviceId = deviceId,
            appVersion = appVersion,
            dbSchemaVersion = DbSchemaVersion,
            createdAt = DateTime.UtcNow,
            includesLogs = includeLogs,
            logFilesCount = logFilesCount,
        };
        // The anonymous object is serialized with default options, so its camelCase names are kept
        // and ReadManifestAsync maps them case-insensitively onto BackupUploadMetadataDto;
        // createdAt is a separate UtcNow read and can be a moment later than the timestamp in the
        // file name.
        await File.WriteAllTextAsync(manifestPath, JsonSerializer.Serialize(manifest), ct).ConfigureAwait(false);

        // 5) Zip — DB + manifest + settings na root úrovni,
        // logy pod podpriečinkom logs/ aby v extract view nepreprekazali kritickým súbom
        ct.ThrowIfCancellationRequested();
        progress.ReportStep(stepOffset + 3, totalSteps, global::Artemis.App.Properties.AppResources.BackupProgressPack);
        // ZipArchiveMode.Create opens the file as a new file and fails if it already exists, so a
        // stale ZIP of the same name is removed first.
        if (File.Exists(zipPath))
        {
            File.Delete(zipPath);
        }

        // Each entry is added only if its staged file exists; everything except logs goes to the
        // root. The using block closes the archive before hashing, so the hash covers the complete
        // file.
        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            // 1) DB
            if (File.Exists(backupDbPath))
            {
                // Entry name is the bare file name, matching the name restore computes from the
                // current database path.
                zip.CreateEntryFromFile(backupDbPath, Path.GetFileName(backupDbPath));
            }

            // 2) Settings
            if (File.Exists(backupSettingsPath))
            {
                zip.CreateEntryFromFile(backupSettingsPath, SettingsFileName);
            }

            // 2b) Tenants registry
            if (File.Exists(backupTenantsPath))
            {
                zip.CreateEntryFromFile(backupTenantsPath, TenantsFileName);
            }

            // 2c) Settings.Sarah
            if (File.Exists(settingsSarahPathBackup))
            {
                zip.CreateEntryFromFile(settingsSarahPathBackup, Path.GetFileName(settingsSarahPathBackup));
            }

            // 3) Logy — ak zvolené a pridané, idú pod podpriečinok logs/
            if (logFilesCount > 0 && Directory.Exists(logsTempDir))
            {
                foreach (var logFile in Directory.GetFiles(logsTempDir))
                {
                    // Uses a forward slash so the "logs/" prefix check in ExtractBackupZip skips
                    // these entries on restore.
                    zip.CreateEntryFromFile(logFile, LogsZipFolder + "/" + Path.GetFileName(logFile));
                }
            }

            // 4) Manifest
            if (File.Exists(manifestPath))
            {
                // Manifest is written last, after it has recorded the log count.
                zip.CreateEntryFromFile(manifestPath, ManifestFileName);
            }
        }

        // 6) SHA256 + size na nasledné porovnanie v API
        ct.ThrowIfCancellationRequested();
        // Hashed only after the archive is closed; the same lowercase hex form is later compared
        // on restore.
        var sha256 = await ComputeSha256Async(zipPath, ct).ConfigureAwait(false);
        var sizeBytes = new FileInfo(zipPath).Length;

        return (zipPath, zipFileName, sha256, sizeBytes);
    }

    /// <summary>
    /// Skopíruje vsetky aktuálne ploché .log súbory z LogTools.LogDir do dočasného
    /// adresára pre export do ZIP. FileShare.ReadWrite — logger môže počas kópiovania
    /// zapisovať.
    /// </summary>
    /// <returns>Počet skopírovaných log súborov</returns>
    private int CollectLogsForBackup(string logsTempDir)
    {
        // Returns the number of copied files. A missing log folder returns 0, a failure on one
        // file skips only that file, and any other error is logged with the count so far returned,
        // so log collection never aborts the backup.
        var collected = 0;
        try
        {
            var logDir = LogTools.LogDir;
            if (string.IsNullOrWhiteSpace(logDir) || !Directory.Exists(logDir))
            {
                _logger.LogWarning("CollectLogsForBackup: log folder {Folder} does not exist", logDir);
                return 0;
            }

            // The logs staging folder is created only after the source folder has been confirmed.
            Directory.CreateDirectory(logsTempDir);

            // kopírujú sa len .log súbory
            foreach (var srcPath in Directory.GetFiles(logDir, "*.log"))
            {
                try
                {
                    var destPath = Path.Combine(logsTempDir, Path.GetFileName(srcPath));
                    // FileShare.ReadWrite lets the open succeed while the logger still has the
                    // file open for writing; the copy holds whatever content exists at the moment
                    // of reading.
                    using var src = new FileStream(srcPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // FileMode.Create overwrites a same-named file already in the staging folder.
                    using var dst = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None);
                    src.CopyTo(dst);
                    collected++;
                }
                catch (Exception copyEx)
                {
                    _logger.LogWarning(copyEx, "CollectLogsForBackup: cannot copy log file {File}", srcPath);
                }
            }

            _logger.LogInformation("CollectLogsForBackup: {Count} log file(s) added to backup", collected);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "CollectLogsForBackup failed - backup continues without logs");
        }
        return collected;
    }

    /// <summary>
    /// Stiahne a “obnoví” zálohu z cloud API.
    /// - Stiahne ZIP do temp
    /// - Validuje metadáta (schemaVersion nesmie byť novšia než tento build)
    /// - Verifikuje SHA256
    /// - Rozbalí ZIP, vypne pripojenie na lokálnu DB a vymení ju
    /// - Overí integrity_check (pri chybe rollback) a aplikuje nastavenia
    /// </summary>
    public async Task RestoreFromCloudAsync(
        string backupId,
        IProgress<ProgressInfo>? progress,
        CancellationToken ct)
    {
        // Whitespace-only ids are rejected too, also with ArgumentNullException.
        if (string.IsNullOrWhiteSpace(backupId))
        {
            throw new ArgumentNullException(nameof(backupId));
        }

        // Same folder as the other restores; it is emptied at start and deleted in finally.
        var tempDir = Path.Combine(FileSystem.CacheDirectory, TempRestoreDir);
        try
        {
            var zipPath = Path.Combine(tempDir, TempRestoreFile);
            TryCleanDir(tempDir); // chceme cisty start pre kazdy restore
            Directory.CreateDirectory(tempDir);

            // 1) stiahnutie zip
            progress.ReportStep(1, 4, global::Artemis.App.Properties.AppResources.RestoreProgressDownload);
            // The download yields a success flag plus the server-side metadata, which serves both
            // for validation and as the expected hash.
            var (success, meta) = await _backupApi.DownloadBackupAsync(backupId, zipPath, ct).ConfigureAwait(false);
            if (!success)
            {
                _logger.LogError("DownloadBackup failed. backupId={Id}", backupId);
                throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.RestoreErrorDownload);
            }

            ct.ThrowIfCancellationRequested();

            // 2) Pre-flight verifikácia metadát pred apply kroky
            progress.ReportStep(2, 4, global::Artemis.App.Properties.AppResources.RestoreProgressMeta);
            // Metadata missing after a successful download still aborts, because the hash check
            // needs it.
            if (meta is null)
            {
                _logger.LogError("RestoreFromApiAsync: cannot fetch metadata for backupId={Id}", backupId);
                throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.RestoreErrorMetadata);
            }

            // Warnings are ignored here and the first Error aborts with its localized message;
            // ApplyZipRestoreAsync runs the same check again on the manifest inside the ZIP.
            var metaIssues = ValidateMetadataForRestore(meta);
            var errorIssue = metaIssues.FirstOrDefault(i => i.Severity == BackupRestoreIssueSeverity.Error);
            if (errorIssue is not null)
            {
                _logger.LogError("RestoreFromApiAsync: blocking error issue {Code} backupId={Id}",
                    errorIssue.Code, backupId);
                throw new InvalidOperationException(errorIssue.Message);
            }

            ct.ThrowIfCancellationRequested();

            // 3) SHA256 voči server hodnote
            progress.ReportStep(3, 4, global::Artemis.App.Properties.AppResources.RestoreProgressVerify);
            // Compared case-insensitively, so uppercase hex from the server matches the lowercase
            // local hash; an empty or missing server hash never matches, so this path always
            // requires a hash.
            var actualSha = await ComputeSha256Async(zipPath, ct).ConfigureAwait(false);
            if (!string.Equals(actualSha, meta.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogError("RestoreFromApiAsync: SHA256 mismatch. Expected={Expected} Actual={Actual}",
                    meta.Sha256, actualSha);
                throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.RestoreErrorChecksum);
            }

            ct.ThrowIfCancellationRequested();
            progress.ReportStep(4, 4, global::Artemis.App.Properties.AppResources.RestoreProgressApply);
            // Only reached after the metadata and hash checks pass; the local database is
            // untouched until this call.
            await ApplyZipRestoreAsync(zipPath, progress, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "RestoreFromApiAsync failed for backupId={Id}", backupId);
            throw;
        }
        finally
        {
            TryCleanDir(tempDir);
        }
    }

    /// <summary>
    /// Lístuje cloud zálohy cez API.
    /// </summary>
    public async Task<IReadOnlyList<Artemis.Shared.Data.BackupMetadataDto>> ListCloudApiBackupsAsync(
        int take,
        int skip,
        string? filterDeviceId = null,
        string? filterDeviceName = null,
        CancellationToken ct = default)
    {
        // Any failure except cancellation is logged and returns an empty list; appIdent is passed
        // as null, so backups of every app are listed, and null device filters are passed through
        // as given.
        try
        {
            //appIdent - podla applikacie sa nefiltruje
            var resp = await _backupApi.GetBackupsAsync(
                deviceName: filterDeviceName,
                deviceId: filterDeviceId,
                appIdent: null,
                take: take,
                skip: skip,
                ct).ConfigureAwait(false);

            // A null result or payload falls back to an empty array rather than null.
            IReadOnlyList<Artemis.Shared.Data.BackupMetadataDto>? list = resp?.Response?.AsReadOnly();
            return list ?? Array.Empty<Artemis.Shared.Data.BackupMetadataDto>();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "ListAsync failed");
            return Array.Empty<Artemis.Shared.Data.BackupMetadataDto>();
        }
    }

    /// <summary>
    /// Vráti Google Drive zálohy z backup priečinka podľa zadaných filtrov.
    /// </summary>
    public async Task<IReadOnlyList<GoogleDriveFileDto>> ListGoogleDriveBackupsAsync(
        int takeCount,
        int skipCount = 0,
        string? filterAppIdent = null,
        string? filterDeviceId = null,
        string? filterDeviceName = null,
        CancellationToken ct = default)
    {
        try
        {
            // Uses the same folder lookup as the backup path; a missing id yields an empty list
            // instead of an error.
            var folderId = await _driveService.EnsureBackupFolderAsync(ct).ConfigureAwait(false);
            if (string.IsNullOrEmpty(folderId))
            {
                _logger.LogWarning("ListGoogleDriveBackupsAsync: priečinok v Google Drive nie je dostupný");
                return Array.Empty<GoogleDriveFileDto>();
            }

            // Arguments go in the order name, device id, app ident, which differs from this
            // method's parameter order.
            var backups = await _driveService.GetBackupsAsync(
                folderId,
                filterDeviceName,
                filterDeviceId,
                filterAppIdent,
                takeCount,
                skipCount,
                ct).ConfigureAwait(false);

            return backups.AsReadOnly();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "ListGoogleDriveBackupsAsync failed");
            return Array.Empty<GoogleDriveFileDto>();
        }
    }

    /// <summary>
    /// Stiahne zálohu z Google Drive, overí metadáta a SHA256 a aplikuje ju.
    /// </summary>
    public async Task RestoreFromGoogleDriveAsync(
        string fileId,
        IProgress<ProgressInfo>? progress,
        CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(fileId))
        {
            throw new ArgumentNullException(nameof(fileId));
        }

        var tempDir = Path.Combine(FileSystem.CacheDirectory, TempRestoreDir);
        try
        {
            var zipPath = Path.Combine(tempDir, TempRestoreFile);
            TryCleanDir(tempDir);
            Directory.CreateDirectory(tempDir);

            // 1) Stiahnutie ZIP.
            progress.ReportStep(1, 2, global::Artemis.App.Properties.AppResources.RestoreProgressDownload);
            // Returns a success flag plus the Drive-side metadata used for validation and the
            // expected hash.
            var (success, meta) = await _driveService.DownloadFileAsync(fileId, zipPath, ct).ConfigureAwait(false);
            if (!success)
            {
                _logger.LogError(
                    "RestoreFromGoogleDriveAsync: stiahnutie súboru zlyhalo. FileId={Id}",
                    fileId);
                throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.RestoreErrorDownload);
            }

            ct.ThrowIfCancellationRequested();

            // 2) Pre-flight verifikácia metadát pred apply (deviceId/schemaVersion).
            if (meta is null)
            {
                _logger.LogError(
                    "RestoreFromGoogleDriveAsync: cannot fetch metadata for fileId={Id}",
                    fileId);
                throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.RestoreErrorMetadata);
            }

            var metaIssues = ValidateMetadataForRestore(meta);
            var errorIssue = metaIssues.FirstOrDefault(i => i.Severity == BackupRestoreIssueSeverity.Error);
            if (errorIssue is not null)
            {
                _logger.LogError(
                    "RestoreFromGoogleDriveAsync: blocking error issue {Code} fileId={Id}",
                    errorIssue.Code, fileId);
                throw new InvalidOperationException(errorIssue.Message);
            }

            ct.ThrowIfCancellationRequested();

            // 3) SHA256 - voči hodnote v metadátach (ak je k dispozícii).
            progress.ReportStep(3, 4, global::Artemis.App.Properties.AppResources.RestoreProgressVerify);
            var actualSha = await ComputeSha256Async(zipPath, ct).ConfigureAwait(false);
            // An empty Sha256 skips the hash check here, unlike the cloud restore, which rejects
            // it.
            if (!string.IsNullOrEmpty(meta.Sha256) && !string.Equals(actualSha, meta.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogError(
                    "RestoreFromApiAsync: SHA256 mismatch. Expected={Expected} Actual={Actual}",
                    meta.Sha256, actualSha);
                throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.RestoreErrorChecksum);
            }

            ct.ThrowIfCancellationRequested();
            progress.ReportStep(2, 2, global::Artemis.App.Properties.AppResources.RestoreProgressApply);
            await ApplyZipRestoreAsync(zipPath, progress, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "RestoreFromGoogleDriveAsync failed for fileId={Id}", fileId);
            throw;
        }
        finally
        {
            TryCleanDir(tempDir);
        }
    }

    /// <summary>
    /// Obnoví zálohu z lokálneho ZIP súboru — skopíruje ho do temp a aplikuje.
    /// </summary>
    public async Task RestoreFromZipAsync(
        string zipFilePath,
        IProgress<ProgressInfo>? progress,
        CancellationToken ct)
    {
        // Checked before any temp work; a missing file raises FileNotFoundException with the
        // ZIP-content message. No metadata or hash check exists on this path beyond the manifest
        // check in ApplyZipRestoreAsync.
        if (!File.Exists(zipFilePath))
        {
            _logger.LogError("RestoreFromZipAsync: ZIP file not found at {Path}", zipFilePath);
            throw new FileNotFoundException(global::Artemis.App.Properties.AppResources.RestoreErrorZipContent, zipFilePath);
        }

        var tempDir = Path.Combine(FileSystem.CacheDirectory, TempRestoreDir);
        try
        {
            TryCleanDir(tempDir);
            Directory.CreateDirectory(tempDir);

            // 1) kópia ZIP do temp
            progress.ReportStep(1, 2, global::Artemis.App.Properties.AppResources.RestoreProgressDownload);
            var zipPath = Path.Combine(tempDir, TempRestoreFile);
            // Copying into the restore folder matters: ApplyZipRestoreAsync extracts next to the
            // ZIP it is given, so using the user's file directly would create "extracted" beside
            // it, outside the folder the finally block removes.
            await CopyFileAsync(zipFilePath, zipPath, ct).ConfigureAwait(false);

            ct.ThrowIfCancellationRequested();

            // 2) aplikovanie zálohy
            progress.ReportStep(2, 2, global::Artemis.App.Properties.AppResources.RestoreProgressApply);
            await ApplyZipRestoreAsync(zipPath, progress, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "RestoreFromZipAsync failed for zipFilePath={Path}", zipFilePath);
            throw;
        }
        finally
        {
            TryCleanDir(tempDir);
        }
    }

    /// <summary>
    /// Rozbalí ZIP zálohy do cieľového adresára. Adresáre a logy (<c>logs/</c>) sa preskakujú,
    /// položky mimo cieľového adresára sa ignorujú.
    /// </summary>
    private void ExtractBackupZip(string zipPath, string extractDir)
    {
        // The folder is created even when no entry ends up extracted.
        Directory.CreateDirectory(extractDir);
        // A trailing separator is appended so the prefix test matches the folder itself and not a
        // sibling such as "extracted2".
        var rootPath = Path.GetFullPath(extractDir);
        if (!rootPath.EndsWith(Path.DirectorySeparatorChar))
        {
            rootPath += Path.DirectorySeparatorChar;
        }

        using var zip = ZipFile.OpenRead(zipPath);
        foreach (var entry in zip.Entries)
        {
            // An empty Name marks a directory entry; entries under logs/ or logs\ are diagnostic
            // only and are never restored.
            if (string.IsNullOrEmpty(entry.Name)
                || entry.FullName.StartsWith(LogsZipFolder + "/", StringComparison.OrdinalIgnoreCase)
                || entry.FullName.StartsWith(LogsZipFolder + "\\", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Each target is resolved to a full path; for example "../x.db" resolves to the parent
            // folder, fails the prefix test and is skipped with a warning.
            var targetPath = Path.GetFullPath(Path.Combine(extractDir, entry.FullName));
            if (!targetPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning("ExtractBackupZip: skipping entry outside target folder {Entry}", entry.FullName);
                continue;
            }

            var targetDir = Path.GetDirectoryName(targetPath);
            if (!string.IsNullOrEmpty(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            // Overwrite allows a second entry with the same name to replace the first one.
            entry.ExtractToFile(targetPath, overwrite: true);
        }
    }

    /// <summary>
    /// Rozbalí ZIP zálohy, overí manifest, nahradí lokálnu DB (rollback pri zlyhaní integrity_check)
    /// a aplikuje nastavenia, profil prevádzky a sarah nastavenia.
    /// </summary>
    private async Task ApplyZipRestoreAsync(
        string zipPath,
        IProgress<ProgressInfo>? progress,
        CancellationToken ct)
    {
        // The extract folder is a sibling of the ZIP and is emptied first, so files from an
        // earlier run cannot satisfy the required-file checks.
        var extractDir = Path.Combine(Path.GetDirectoryName(zipPath)!, "extracted");
        TryCleanDir(extractDir);

        // 1) rozbalenie
        progress.ReportStep(1, 6, global::Artemis.App.Properties.AppResources.RestoreProgressUnzip);
        ExtractBackupZip(zipPath, extractDir);

        // The expected entry name comes from the current database path, so a ZIP whose DB entry
        // carries a different name is rejected as missing files.
        var dbFileName = Path.GetFileName(GetDatabasePath());
        var restoredDbPath = Path.Combine(extractDir, dbFileName);
        var restoredSettingsPath = Path.Combine(extractDir, SettingsFileName);
        var restoredTenantsPath = Path.Combine(extractDir, TenantsFileName);
        var settingsSarahFile = string.Format(SettingsSarahFileNameFormat, Settings.AppIdent);
        var settingsSarahPath = Path.Combine(extractDir, settingsSarahFile);
        var manifestPath = Path.Combine(extractDir, ManifestFileName);

        // The DB and the manifest are required; settings, tenant registry and sarah files are
        // optional and skipped when absent.
        if (!File.Exists(restoredDbPath) || !File.Exists(manifestPath))
        {
            _logger.LogError("ApplyZipRestoreAsync: ZIP is missing required files");
            throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.RestoreErrorZipContent);
        }

        // 2) manifest
        progress.ReportStep(2, 6, global::Artemis.App.Properties.AppResources.RestoreProgressMeta);
        // Null covers a missing, empty or malformed manifest; the restore stops before the live
        // database is touched.
        var manifest = await ReadManifestAsync(manifestPath, ct).ConfigureAwait(false);
        if (manifest is null)
        {
            _logger.LogError("ApplyZipRestoreAsync: manifest.json is missing or invalid");
            throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.RestoreErrorZipContent);
        }

        // The blocking check runs again on the manifest, which also covers ZIP-file restores that
        // had no server metadata.
        var errorIssue = ValidateMetadataForRestore(manifest)
            .FirstOrDefault(i => i.Severity == BackupRestoreIssueSeverity.Error);
        if (errorIssue is not null)
        {
            _logger.LogError("RestoreFromApiAsync: blocking error issue {Code}", errorIssue.Code);
            throw new InvalidOperationException(errorIssue.Message);
        }

        ct.ThrowIfCancellationRequested();

        var dbPath = GetDatabasePath();
        // File.Replace moves the current database here; it serves the rollback and is left in
        // place after a successful restore.
        var snapshotPath = dbPath + ".before-restore";

        // 3) nahradenie DB
        progress.ReportStep(3, 6, global::Artemis.App.Properties.AppResources.RestoreProgressApply);
        // Order matters: the checkpoint first folds pending WAL pages into the old file, then the
        // provider's connections are closed and the -wal, -shm and -journal files deleted, so no
        // leftover side file from the old database sits next to the restored one.
        await CheckpointDatabaseAsync(dbPath, ct).ConfigureAwait(false);
        await ReleaseDatabaseAsync(dbPath).ConfigureAwait(false);
        ReplaceDatabaseFile(restoredDbPath, dbPath, snapshotPath);

        // 4) integrity_check, pri chybe rollback zo snapshotu
        progress.ReportStep(4, 6, global::Artemis.App.Properties.AppResources.RestoreProgressVerify);
        // Runs on the swapped-in file over a fresh read-only connection.
        if (!await CheckIntegrityAsync(dbPath, ct).ConfigureAwait(false))
        {
            _logger.LogError("ApplyZipRestoreAsync: integrity_check FAIL - rolling back");
            // Rollback releases again, then puts the snapshot back over the database with no
            // further backup; when no snapshot exists, as after a first restore done by File.Move,
            // only the exception is thrown.
            await ReleaseDatabaseAsync(dbPath).ConfigureAwait(false);
            if (File.Exists(snapshotPath))
            {
                File.Replace(snapshotPath, dbPath, null);
            }

            throw new InvalidOperationException(global::Artemis.App.Properties.AppResources.RestoreErrorIntegrity);
        }

        // Called only after the restored database has passed integrity_check.
        TenantSettingsStore.Invalidate();

        // 5) nastavenia + profil prevádzky
        progress.ReportStep(5, 6, global::Artemis.App.Properties.AppResources.RestoreProgressSettings);
        // Settings and tenant profile are applied after the database swap; their failures are
        // logged inside the helpers and do not undo the restore.
        ApplySettings(restoredSettingsPath);
        ApplyTenantProfile(restoredTenantsPath);

        // 6) sarah nastavenia
        if (File.Exists(settingsSarahPath))
        {
            // The file is copied back into LogTools.LogDir under the name built from the current
            // Settings.AppIdent, so only an entry with that exact name is found.
            progress.ReportStep(6, 6, global::Artemis.App.Properties.AppResources.RestoreProgressSettingsSarah);
            var settingsSarahDestPath = Path.Combine(LogTools.LogDir, settingsSarahFile);
            File.Copy(settingsSarahPath, settingsSarahDestPath, overwrite: true);
        }

        _logger.LogInformation("ApplyZipRestoreAsync: done");
        progress.Report(global::Artemis.App.Properties.AppResources.RestoreProgressDone);
    }
    #endregion

    #region  Rotácia lokálnyc backup
    /// <summary>
    /// Rotuje lokálnu zalohu. Zoskupí zálohy podľa dňa (LastWriteTimeUtc.Date),
    /// ponechá keepDays najnovších dní a zálohy zo starších dní zmaže.
    /// </summary>
    private void CleanupOldLocalBackups(string folderPath, int keepDays)
    {
        // Considers every "backup.*.zip" file in the folder, whatever its device or app, and
        // groups by the UTC date of the last write. Example with keepDays 2 and files from four
        // days, newest first: 3, 1, 2 and 1 files; the four files of the two newest days stay and
        // the three files of the two older days are deleted.
        try
        {
            // zoskupí súbory podľa deň
            var byDay = Directory.GetFiles(folderPath, "backup.*.zip")
                .Select(f => new FileInfo(f))
                .GroupBy(f => f.LastWriteTimeUtc.Date)
                .OrderByDescending(g => g.Key)   // Najnovsie prve
                .ToList();


            // At most keepDays distinct days present means there is nothing to delete, however
            // many files each day holds.
            if (byDay.Count <= keepDays)
            {
                // v odchovávacom rozsahu nič nemazať
                return;
            }


            // dni za prvými keepDays sa vymažú
            var toDelete = byDay.Skip(keepDays).SelectMany(g => g).ToList();
            // Each deletion is attempted separately; a failure is logged and the loop continues.
            foreach (var file in toDelete)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "CleanupOldLocalBackups: cannot delete {File}", file.FullName);
                }
            }

            // The logged count is the planned number and includes files whose deletion failed.
            _logger.LogInformation(
                "CleanupOldLocalBackups: removed {Count} old backup(s) from {Folder}",
                toDelete.Count, folderPath);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "CleanupOldLocalBackups failed for folder {Folder}", folderPath);
        }
    }

    /// <summary>
    /// Vymazanie záloh v cloud API nad keepCount najnovších pre aktuálne zariadenie.
    /// </summary>
    private async Task CleanupOldCloudBackups(int keepCount, CancellationToken ct)
    {
        try
        {
            // Both ids are required; without them no backup can be tied to this device and app, so
            // cleanup is skipped.
            var deviceId = _config.DeviceId;
            var appIdent = _config.AppIdent;

            if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(appIdent))
            {
                _logger.LogWarning("CleanupOldCloudBackups skipped: missing deviceId or appIdent");
                return;
            }

            // Null take and skip request the full list for this device and app.
            var resp = await _backupApi.GetBackupsAsync(
                deviceName: null,
                deviceId: deviceId,
                appIdent: appIdent,
                take: null,
                skip: null,
                ct).ConfigureAwait(false);

            var backupsForDevice = resp?.Response;
            if (backupsForDevice == null || backupsForDevice.Count == 0)
            {
                return;
            }

            // zoznam zaloh pre aktualne zariadenie, najnovsie prve
            var sortedByCreated = backupsForDevice
                .Where(b => string.Equals(b.DeviceId, deviceId, StringComparison.OrdinalIgnoreCase)
                            && string.Equals(b.AppIdent, appIdent, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(b => b.CreatedAt)
                .ToList();

            if (sortedByCreated.Count <= keepCount)
            {
                return; // v odchovávacom rozsahu nič neznič
            }

            // keepCount najnovších záloh sa ponechá, ostatné sa zmažú
            var toDelete = sortedByCreated.Skip(keepCount).ToList();

            var deleted = 0;
            foreach (var backup in toDelete)
            {
                // Entries without an Id are skipped and not counted; each deletion failure is
                // logged and the rest continue.
                if (string.IsNullOrEmpty(backup.Id))
                {
                    continue;
                }

                try
                {
                    await _backupApi.DeleteBackupAsync(backup.Id, ct).ConfigureAwait(false);
                    deleted++;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _logger.LogWarning(ex, "CleanupOldCloudBackups: cannot delete backup {Id}", backup.Id);
                }
            }

            _logger.LogInformation(
                "CleanupOldCloudBackups: removed {Count} old backup(s). KeepCount={KeepCount}",
                deleted, keepCount);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "CleanupOldCloudBackups failed");
        }
    }

    #endregion

    #region Implementation Helpers

    /// <summary>
    /// Vráti absolutnú cestu aktuálnej lokálnej DB podľa appIdent (prázdny appIdent = prázdny reťazec).
    /// </summary>
    private string GetDatabasePath()
    {
        // A null AppIdent is passed as an empty string; the same path serves as backup source and
        // restore target.
        var ident = _config.AppIdent ?? string.Empty;
        var fileName = TenantPaths.GetDataDbName(ident);
        var folder = TenantPaths.GetDbFolder();
        return Path.Combine(folder, fileName);
    }

    /// <summary>
    /// Streams with 80 KB async buffers; the destination is created or truncated and opened without
    /// sharing while the copy runs.
    /// </summary>
    private static async Task CopyFileAsync(string sourcePath, string destPath, CancellationToken ct)
    {
        await using var src = new FileStream(
            sourcePath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read,
            bufferSize: 81920,
            useAsync: true);

        await using var dst = new FileStream(
            destPath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            bufferSize: 81920,
            useAsync: true);

        await src.CopyToAsync(dst, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Pomocné SQLite súbory, ktoré sa pred nahradením DB mažú.
    /// </summary>
    private static readonly string[] DbSideFileSuffixes = { "-wal", "-shm", "-journal" };

    /// <summary>
    /// Uvolní zámky nad aktívnou DB pred nahradením z backupu.
    ///
    /// Dôležite je <see cref="IArtemisDataProvider.CloseDatabaseConnections"/>,
    /// ktorý zaisťuje ze všetky pripojenia sa zavreli pred nahradením súborov.
    ///
    /// Auxiliárne SQLite súbory (-wal, -shm, -journal) sa opatrne zmažú.
    /// </summary>
    private async Task ReleaseDatabaseAsync(string dbPath)
    {
        try
        {
            // CancellationToken.None keeps a cancellation from interrupting the close halfway
            // through; a failure only warns, and file replacement proceeds anyway.
            await _dataProvider.CloseDatabaseConnections(CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "ReleaseDatabaseAsync: zatvorenie DB spojeni zlyhalo");
        }

        // Stale side files belonging to the old database would otherwise sit beside the restored
        // main file; files that cannot be deleted are logged and left.
        foreach (var suffix in DbSideFileSuffixes)
        {
            var sideFile = dbPath + suffix;
            try
            {
                if (File.Exists(sideFile))
                {
                    File.Delete(sideFile);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "ReleaseDatabaseAsync: subor {File} sa neda zmazat", sideFile);
            }
        }
    }


    /// <summary>
    /// Nahradí aktívnu DB obnovenou kópiou. <c>File.Replace</c> nahradí
    /// destination source (vyžaduje, aby destination existovala); pôvodná destination sa uloží
    /// do <c>snapshotPath</c> pre rollback ak integrity_check zlyhá.
    /// </summary>
    private static void ReplaceDatabaseFile(string restoredDbPath, string dbPath, string snapshotPath)
    {
        // After File.Replace, restoredDbPath no longer exists and the old database lives at
        // snapshotPath; when no database exists yet, File.Move is used and no snapshot is created.
        if (!File.Exists(dbPath))
        {
            // Prvý restore (lokálna DB neexistuje) — len File.Move
            File.Move(restoredDbPath, dbPath);
            return;
        }

        // File.Replace nahradí destination - restoredDbPath sa potom
        // stane jediný source pre SQLite.
        File.Replace(restoredDbPath, dbPath, snapshotPath);
    }
    /// <summary>
    /// Hot backup SQLite DB cez "VACUUM INTO 'target_path'", ktorý po WAL checkpointe
    /// vytvorí konzistentnú kópiu DB do nového súboru.
    /// </summary>
    private static async Task HotBackupDatabaseAsync(string dbPath, string backupPath, CancellationToken ct)
    {
        // Both the checkpoint and VACUUM INTO run over a private connection opened here, separate
        // from the data provider's connections.
        if (!File.Exists(dbPath))
        {
            throw new FileNotFoundException("Lokálna databáza neexistuje.", dbPath);
        }

        var connection = new SQLite.SQLiteAsyncConnection(dbPath, SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.SharedCache, true);
        try
        {
            //WAL checkpoint - zabezpeci ze sa vsetko zapise do main DB pred backupom.
            await connection.QueryAsync<WalCheckpointResult>("PRAGMA wal_checkpoint(TRUNCATE);").ConfigureAwait(false);
            // Cancellation is checked only between the checkpoint and the VACUUM; the VACUUM
            // itself runs to completion.
            ct.ThrowIfCancellationRequested();

            // VACUUM INTO vytvori konzistentny backup - robustnejšie než file copy.
            await connection.ExecuteAsync($"VACUUM INTO '{backupPath.Replace("'", "''")}';").ConfigureAwait(false);
        }
        finally
        {
            // The connection is closed in finally, even when the checkpoint or the VACUUM throws.
            await connection.CloseAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Pred nahradením DB pri restore: zabezpečí, že všetko je zapísané do hlavnej DB (WAL TRUNCATE).
    /// </summary>
    private static async Task CheckpointDatabaseAsync(string dbPath, CancellationToken ct)
    {
        if (!File.Exists(dbPath))
        {
            return;
        }

        var connection = new SQLite.SQLiteAsyncConnection(dbPath, SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.SharedCache, true);
        try
        {
            try
            {
                await connection.QueryAsync<WalCheckpointResult>("PRAGMA wal_checkpoint(TRUNCATE);").ConfigureAwait(false);
            }
            catch
            {
                // best-effort
            }
        }
        finally
        {
            await connection.CloseAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// SQLite PRAGMA integrity_check na otvorenej súbore. Vráti true iba ak "ok".
    /// </summary>
    private static async Task<bool> CheckIntegrityAsync(string dbPath, CancellationToken ct)
    {
        // Opens read-only, so the check cannot modify the file it is judging.
        var connection = new SQLite.SQLiteAsyncConnection(
            dbPath,
            SQLite.SQLiteOpenFlags.ReadOnly | SQLite.SQLiteOpenFlags.SharedCache,
            true);
        try
        {
            try
            {
                // The first column of the first row is "ok" only when no problem was found; any
                // other text, or any exception while opening or querying, returns false and
                // triggers rollback.
                var result = await connection.ExecuteScalarAsync<string>("PRAGMA integrity_check;").ConfigureAwait(false);
                return string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        finally
        {
            await connection.CloseAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Sha256 hash súboru v hex lowercase.
    /// </summary>
    private static async Task<string> ComputeSha256Async(string filePath, CancellationToken ct)
    {
        // 80 KB async reads; FileShare.Read allows other readers while the hash runs.
        await using var fs = new FileStream(filePath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read,
                 bufferSize: 81920,
                 useAsync: true);

        // The 32-byte digest becomes 64 lowercase hex characters, the form stored in upload
        // metadata and compared on restore.
        var hash = await SHA256.HashDataAsync(fs, ct).ConfigureAwait(false);
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    // ==== Settings (globálne app settings) ====

    /// <summary>
    /// Explicitne deklarované settings, ktoré je možné zálohovať (17 kľúčov z
    /// <see cref="Artemis.App.Settings"/>). Nezálohujú sa napr.:
    ///   • Autentifikačné tokeny a credentials
    ///   • AppIdent (odvádzaný z device configu)
    ///   • LastBackupAt (user nechce prevziať info o inej zálohe)
    /// </summary>
    private static readonly IReadOnlyList<(string Key, Func<object?> Get, Action<object?> Set)> KnownSettings = new (string Key, Func<object?> Get, Action<object?> Set)[]
    {
        ("global.debugMode",             () => Settings.DebugMode,             v => { if (v is bool b) Settings.DebugMode = b; }),
        ("global.webCoreDomain",         () => Settings.WebCoreDomain,         v => { if (v is string s) Settings.WebCoreDomain = s; }),
        ("global.cultureInfo",           () => Settings.GlobalCultureInfo,     v => { if (v is string s) Settings.GlobalCultureInfo = s; }),
        ("global.supportEmail",          () => Settings.SupportEmail,          v => { if (v is string s) Settings.SupportEmail = s; }),
        ("global.sarahUrlEndpoint",      () => Settings.SarahUrlEndpoint,      v => { if (v is string s) Settings.SarahUrlEndpoint = s; }),
        ("global.autoStart",             () => Settings.AutoStart,             v => { if (v is bool b) Settings.AutoStart = b; }),
        ("global.checkUpdate",           () => Settings.CheckUpdate,           v => { if (v is bool b) Settings.CheckUpdate = b; }),
        ("global.useWebView",            () => Settings.UseWebView,            v => { if (v is bool b) Settings.UseWebView = b; }),
        ("global.isWebBrowserAvailable", () => Settings.IsWebBrowserAvailable, v => { if (v is bool b) Settings.IsWebBrowserAvailable = b; }),
        ("global.sendCrashAutomatic",    () => Settings.SendCrashAutomatic,    v => { if (v is bool b) Settings.SendCrashAutomatic = b; }),
        ("global.analyticsMode",         () => Settings.AnalyticsMode,         v => { if (v is int i) Settings.AnalyticsMode = i; }),
        ("global.usePhoneBroadcast",     () => Settings.UsePhoneBroadcast,     v => { if (v is bool b) Settings.UsePhoneBroadcast = b; }),
        ("global.useNFCReader",          () => Settings.UseNFCReader,          v => { if (v is bool b) Settings.UseNFCReader = b; }),
        ("global.deviceName",            () => Settings.DeviceName,            v => { if (v is string s) Settings.DeviceName = s; }),
        ("global.unattendMode",          () => Settings.UnattendMode,          v => { if (v is bool b) Settings.UnattendMode = b; }),
        ("global.homeStatsCollapsed",    () => Settings.HomeStatsCollapsed,    v => { if (v is bool b) Settings.HomeStatsCollapsed = b; }),
        ("global.appThemePreference",    () => Settings.AppThemePreference,    v => { if (v is int i) Settings.AppThemePreference = i; }),
    };

    /// <summary>
    /// Export app settings do JSON súboru cez <see cref="KnownSettings"/> whitelist.
    /// </summary>
    private void ExportSettings(string destPath)
    {
        // Only keys from the KnownSettings whitelist are exported; a getter that throws leaves its
        // key out, and a null value is written as JSON null.
        var dict = new Dictionary<string, object?>();

        foreach (var (key, get, _) in KnownSettings)
        {
            try
            {
                dict[key] = get();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "ExportSettings: hodnotu {Key} sa nepodarilo precitat", key);
            }
        }

        // Values serialize by runtime type (bool as true/false, int as a number, string as text),
        // which is exactly the set ApplySettings can read back.
        File.WriteAllText(destPath, JsonSerializer.Serialize(dict, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// Načíta JSON s exportovanými nastaveniami a aplikuje ich cez <see cref="KnownSettings"/>.
    ///
    /// • Neznáme kľúče sa ignorujú.
    /// • Akceptujú sa hodnoty typu string/bool/int; ostatné (Array/Object/Null, neceločíselné čísla) sa preskočia.
    /// • Nastavenie, ktoré zlyhá, sa zaloguje a preskočí.
    /// </summary>
    private void ApplySettings(string sourcePath)
    {
        // A missing file leaves all current settings unchanged; unreadable JSON is logged and also
        // changes nothing.
        if (!File.Exists(sourcePath))
        {
            _logger.LogWarning("ApplySettings: zaloha neobsahuje {File} - globalne nastavenia sa nemenia", SettingsFileName);
            return;
        }

        Dictionary<string, JsonElement>? values;
        try
        {
            values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(sourcePath));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "ApplySettings: {File} sa nepodarilo precitat", SettingsFileName);
            return;
        }

        if (values is null)
        {
            return;
        }

        // Iteration runs over the whitelist, not the file, so unknown keys in the JSON are ignored
        // and keys missing from the file keep their current values.
        foreach (var (key, _, set) in KnownSettings)
        {
            if (!values.TryGetValue(key, out var element))
            {
                continue;
            }

            try
            {
                // Example: 3.5 fails TryGetInt32 and is skipped; the string "true" reaches a bool
                // setter, but that setter's type pattern rejects it, so it is silently ignored
                // too.
                var value = element.ValueKind switch
                {
                    JsonValueKind.String => element.GetString(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Number => element.TryGetInt32(out var n) ? (object?)n : null,
                    _ => null, // Array/Object/Null nepatría do global settings – skip
                };

                // JSON null and unsupported kinds are never passed on, so no setting is set to
                // null; an empty string still passes.
                if (value is not null)
                {
                    set(value);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "ApplySettings: hodnotu {Key} sa nepodarilo nastavit", key);
            }
        }
    }

    /// <summary>
    /// Prebalí register prevádzok z appdata do backup ZIP-u. Profil prevádzky
    /// (DisplayName, VenueKind, subdomain) ide spolu so zálohou;
    /// inak by po obnove chýbal profil alebo by prevádzka padla do karantény.
    /// </summary>
    private void TryCopyTenantsRegistry(string destPath)
    {
        try
        {
            // A missing source file does nothing; any copy failure is logged, and the backup
            // continues without the registry.
            var sourcePath = TenantPaths.GetTenantsFilePath();
            if (File.Exists(sourcePath))
            {
                File.Copy(sourcePath, destPath, overwrite: true);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "TryCopyTenantsRegistry: register prevadzok sa nepodarilo pribalit");
        }
    }

    /// <summary>
    /// Doplní chýbajúce polia aktívnej prevádzky (DisplayName, Subdomain) a VenueKind z profilu v zálohe.
    /// Pri nezhode typu prevádzky sa profil nemení.
    /// </summary>
    private void ApplyTenantProfile(string sourcePath)
    {
        if (!File.Exists(sourcePath))
        {
            return;
        }

        try
        {
            // The tenant context comes from the static service provider; without it, or without an
            // active tenant, the method returns silently.
            var tenantContext = global::Artemis.App.Helpers.AppServices.ServiceProvider?.GetService<ITenantContext>();
            var current = tenantContext?.ActiveTenant;
            if (tenantContext is null || current is null)
            {
                return;
            }

            // Read case-insensitively, so camelCase names in the file map onto the properties.
            var registry = JsonSerializer.Deserialize<BackupTenantsRegistry>(
                File.ReadAllText(sourcePath), _caseInsensitiveOptions);
            // Matched by TenantId with a case-insensitive comparison; the file's ActiveTenantId
            // plays no part here.
            var tenantProfile = registry?.Tenants?.FirstOrDefault(
                t => string.Equals(t.TenantId, current.TenantId, StringComparison.InvariantCultureIgnoreCase));
            if (tenantProfile is null)
            {
                return;
            }

            // A different tenant type leaves the profile untouched.
            if (tenantProfile.Type != current.Type)
            {
                _logger.LogWarning(
                    "ApplyTenantProfile: typ prevadzky v zalohe ({Backup}) sa lisi od aktualnej ({Current}) - profil sa nemeni",
                    tenantProfile.Type, current.Type);
                return;
            }

            var changed = false;
            // DisplayName and Subdomain are filled only when blank locally and present in the
            // backup; VenueKind, by contrast, is overwritten whenever the backup has a different
            // non-null value.
            if (string.IsNullOrWhiteSpace(current.DisplayName) && !string.IsNullOrWhiteSpace(tenantProfile.DisplayName))
            {
                current.DisplayName = tenantProfile.DisplayName;
                changed = true;
            }

            if (string.IsNullOrWhiteSpace(current.Subdomain) && !string.IsNullOrWhiteSpace(tenantProfile.Subdomain))
            {
                current.Subdomain = tenantProfile.Subdomain;
                changed = true;
            }

            if (tenantProfile.VenueKind is not null && tenantProfile.VenueKind != current.VenueKind)
            {
                current.VenueKind = tenantProfile.VenueKind;
                changed = true;
            }

            if (!changed)
            {
                return;
            }

            // Saved only when at least one field changed.
            tenantContext.AddOrUpdate(current);

            _logger.LogInformation(
                "ApplyTenantProfile: profil prevadzky {Tenant} doplneny zo zalohy",
                current.TenantId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "ApplyTenantProfile: profil prevadzky sa nepodarilo doplnit zo zalohy");
        }
    }

    /// <summary>
    /// Zjednodušený model registra prevádzok (<c>ActiveTenantId</c> + <c>Tenants</c>)
    /// na načítanie profilu prevádzky zo zálohy.
    /// </summary>
    private sealed class BackupTenantsRegistry
    {
        public string? ActiveTenantId { get; set; }

        public List<TenantProfile>? Tenants { get; set; }
    }

    /// <summary>
    /// JSON options explicitne case-insensitive — používa sa pre registry a manifest,
    /// kde záloha pochádza typicky s camelCase (napr. <c>tenantId</c>, <c>activeTenantId</c>).
    /// </summary>
    private static readonly JsonSerializerOptions _caseInsensitiveOptions = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// SQLite PRAGMA wal_checkpoint štruktúra pre <c>SQLiteAsyncConnection.QueryAsync</c>.
    /// </summary>
    private sealed class WalCheckpointResult
    {
        public int busy { get; set; }

        public int log { get; set; }

        public int checkpointed { get; set; }
    }

    /// <summary>
    /// Načíta manifest zo zadanej cesty v dočasnom adresári.
    /// </summary>
    /// <param name="manifestPath">Cesta k manifest.json v temp/extracted/</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Meta objekt vygenerovaný zo JSON súboru, alebo null pri chybe/chýbajúcom súbore.
    /// </returns>
    private async Task<Artemis.Shared.Data.BackupUploadMetadataDto?> ReadManifestAsync(string manifestPath, CancellationToken ct)
    {
        // Returns null for a missing, empty or malformed file, and also when the JSON is the
        // literal null; I/O errors during the read are not caught here.
        if (!File.Exists(manifestPath))
        {
            _logger.LogError("ReadManifestAsync: file not found at {Path}", manifestPath);
            return null;
        }

        var json = await File.ReadAllTextAsync(manifestPath, ct).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(json))
        {
            _logger.LogError("ReadManifestAsync: file is empty at {Path}", manifestPath);
            return null;
        }

        try
        {
            return System.Text.Json.JsonSerializer.Deserialize<Artemis.Shared.Data.BackupUploadMetadataDto>(json, _caseInsensitiveOptions);
        }
        catch (System.Text.Json.JsonException ex)
        {
            _logger.LogError(ex, "ReadManifestAsync: failed to deserialize manifest at {Path}", manifestPath);
            return null;
        }
    }
    /// <summary>
    /// Null or empty input gives an empty string; '/' and '\' are replaced explicitly because the
    /// invalid-character set differs between platforms. Example: "a/b:c" becomes "a_b_c" where ':'
    /// is invalid, and "a_b:c" where it is not.
    /// </summary>
    private static string SanitizeFileNamePart(string part)
    {
        if (string.IsNullOrEmpty(part))
        {
            return string.Empty;
        }

        // neplatné znaky a oddeľovače ciest sa nahradia '_'
        var invalid = Path.GetInvalidFileNameChars();
        return new string(part.Select(c => c is '/' or '\\'
            ? '_'
            : (invalid.Contains(c) ? '_' : c)).ToArray());
    }

    /// <summary>
    /// Recursive delete whose errors are ignored; a folder that could not be removed stays, and the
    /// callers' following CreateDirectory simply reuses it.
    /// </summary>
    private static void TryCleanDir(string dir)
    {
        try
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, recursive: true);
            }
        }
        catch
        {
            // ignoruje .
        }
    }
    #endregion
}
