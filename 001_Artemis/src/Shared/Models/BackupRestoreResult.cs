namespace Artemis.Shared.Models
{
    /// <summary>
    /// How the choice of a backup to restore ended.
    /// </summary>
    public enum BackupRestoreResult
    {
        Cancelled,
        Restored,
        Failed,
    }
}
