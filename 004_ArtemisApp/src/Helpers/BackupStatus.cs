using Artemis.App.ViewModels.Setup;
using Artemis.Services;

namespace Artemis.App.Helpers;

/// <summary>
/// Stav lokálnych záloh pre úvodnú obrazovku.
/// </summary>
public static class BackupStatus
{
    /// <summary>
    /// Rezerva v dňoch, o ktorú sa môže záloha oneskoriť oproti nastavenému intervalu.
    /// </summary>
    public const int OverdueToleranceDays = 1;

    /// <summary>
    /// Po tomto počte dní od poslednej úspešnej zálohy sa zobrazí pripomienka.
    /// </summary>
    public const int ForcedReminderDays = 15;

    /// <summary>
    /// Posudzuje sa posledná úspešná záloha. Ak žiadna nie je, použije sa čas vzniku lokálnej DB.
    /// </summary>
    public static bool IsForcedReminderDue(DateTime lastSuccessUtc, DateTime dbCreatedUtc) =>
        DateTime.SpecifyKind(lastSuccessUtc != DateTime.MinValue ? lastSuccessUtc : dbCreatedUtc, DateTimeKind.Utc)
        < DateTime.UtcNow.AddDays(-ForcedReminderDays);

    /// <summary>
    /// Status is checked in a fixed order: not configured, then last attempt failed, then fresh or
    /// stale. A failed last attempt shows Failed even if an older backup would still count as
    /// fresh.
    /// </summary>
    public static BackupStatusInfo Current
    {
        get
        {
            BackupMode mode = (BackupMode)Settings.LocalBackupMode;
            if (!Settings.LocalBackupAutoEnabled || mode == BackupMode.Off)
                return new BackupStatusInfo(BackupHomeStatus.NotConfigured, mode, null, BackupErrorKind.None);

            DateTime lastSuccess = Settings.LastBackupAt;
            bool hasSuccess = lastSuccess != DateTime.MinValue;

            // An attempt time of MinValue means no attempt was ever made, so the success flag is
            // ignored in that case.
            if (Settings.LastBackupAttemptAt != DateTime.MinValue && !Settings.LastBackupSucceeded)
            {
                BackupErrorKind kind = (BackupErrorKind)Settings.LastBackupErrorKind;
                return new BackupStatusInfo(BackupHomeStatus.Failed, mode, hasSuccess ? lastSuccess : null, kind);
            }

            // Rezerva o jeden deň: záloha sa môže oneskoriť alebo nestihnúť hneď pri prvom otvorení.
            int allowedDays = Math.Max(1, Settings.LocalBackupIntervalDays) + OverdueToleranceDays;
            // Example: interval 7 days plus 1 day of tolerance gives 8, so a backup from 8 days
            // ago is still Ok and one from 9 days ago is Stale. An interval of 0 or less counts as
            // 1.
            bool fresh = hasSuccess && lastSuccess >= DateTime.UtcNow.AddDays(-allowedDays);
            return new BackupStatusInfo(fresh ? BackupHomeStatus.Ok : BackupHomeStatus.Stale, mode, hasSuccess ? lastSuccess : null, BackupErrorKind.None);
        }
    }
}
