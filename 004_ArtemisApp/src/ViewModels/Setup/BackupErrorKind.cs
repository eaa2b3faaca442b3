namespace Artemis.App.ViewModels.Setup;

/// <summary>
/// Why the last backup failed (kept as int in Settings.LastBackupErrorKind).
/// </summary>
public enum BackupErrorKind
{
    None,
    Offline,
    TargetUnavailable,
    GoogleDriveDisconnected,
    Other,
}
