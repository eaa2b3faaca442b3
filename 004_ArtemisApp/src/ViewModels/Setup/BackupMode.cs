namespace Artemis.App.ViewModels.Setup;

/// <summary>
/// Where the automatic backup goes (kept as int in Settings.LocalBackupMode).
/// </summary>
public enum BackupMode
{
    Off,
    Local,
    Server,
    GoogleDrive,
}
