namespace Artemis.Shared.Data
{
    /// <summary>
    /// A warning asks the user; an error blocks the restore.
    /// </summary>
    public enum BackupRestoreIssueSeverity
    {
        Warning,
        Error,
    }
}
