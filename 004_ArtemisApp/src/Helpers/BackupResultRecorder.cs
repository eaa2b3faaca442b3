using Artemis.App.ModelsMessages;
using Artemis.App.ViewModels.Setup;
using CommunityToolkit.Mvvm.Messaging;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;

namespace Artemis.App.Helpers;

/// <summary>
/// Zapisuje výsledok posledného pokusu o zálohu (ticket #4211) do <see cref="Settings"/> +
/// rozošle <see cref="BackupResultChangedMessage"/> pre HOME widget.
///
/// Klasifikácia chyby je best-effort: prechádza reťazec <see cref="Exception.InnerException"/>
/// a hľadá známe typy. Default `Other`.
/// </summary>
internal static class BackupResultRecorder
{
    public static void RecordSuccess(BackupMode mode)
    {
        // The time is stored in UTC.
        Settings.LastBackupAttemptAt = DateTime.UtcNow;
        Settings.LastBackupSucceeded = true;
        Settings.LastBackupAttemptMode = (int)mode;
        // Success resets the error kind, so the widget drops the previous failure.
        Settings.LastBackupErrorKind = (int)BackupErrorKind.None;
        // The message is sent after Settings are written, so receivers that read Settings see the
        // new values.
        WeakReferenceMessenger.Default.Send(new BackupResultChangedMessage(true, mode, BackupErrorKind.None));
    }

    public static void RecordFailure(BackupMode mode, Exception ex)
    {
        var errorKind = ClassifyError(ex, mode);
        Settings.LastBackupAttemptAt = DateTime.UtcNow;
        Settings.LastBackupSucceeded = false;
        Settings.LastBackupAttemptMode = (int)mode;
        Settings.LastBackupErrorKind = (int)errorKind;
        WeakReferenceMessenger.Default.Send(new BackupResultChangedMessage(false, mode, errorKind));
    }

    private static BackupErrorKind ClassifyError(Exception ex, BackupMode mode)
    {
        // The chain is walked from the outermost exception inward, and the first match wins. An
        // outer IOException wrapping a SocketException gives TargetUnavailable.
        for (var current = ex; current is not null; current = current.InnerException)
        {
            // At each level, the network types are checked before the file-system types.
            if (current is HttpRequestException
                or SocketException
                or TimeoutException)
                return BackupErrorKind.Offline;

            // DirectoryNotFoundException is itself an IOException; it is listed here for clarity.
            if (current is UnauthorizedAccessException
                or DirectoryNotFoundException
                or IOException)
                return BackupErrorKind.TargetUnavailable;
        }

        // A disconnected Google Drive is reported only when no network or file-system type appears
        // anywhere in the chain.
        if (mode == BackupMode.GoogleDrive && !Settings.LocalGoogleDriveConnected)
            return BackupErrorKind.GoogleDriveDisconnected;

        return BackupErrorKind.Other;
    }
}

/// <summary>Home widget status — pre farbu/text na paškvile (zelená / červená / šedá / skrytá).</summary>
public enum BackupHomeStatus
{
    /// <summary>Backup je vypnutý v Settings.</summary>
    Off = 0,
    /// <summary>Ešte nebol pokus o backup.</summary>
    Unknown,
    /// <summary>Naposledy OK.</summary>
    BackedUp,
    /// <summary>Naposledy FAILED.</summary>
    NotBackedUp,
    /// <summary>Automatic backup is off or has no target.</summary>
    NotConfigured,
    /// <summary>The last attempt failed.</summary>
    Failed,
    /// <summary>The last backup is within the interval.</summary>
    Ok,
    /// <summary>The last backup is older than the interval allows.</summary>
    Stale
}

/// <summary>Stav pre home widget.</summary>
public sealed record BackupStatusInfo(
    BackupHomeStatus Status,
    BackupMode Mode,
    DateTime? LastSuccessAt,
    BackupErrorKind ErrorKind);
