/*
 * Holds one finding from a backup restore: its severity, a code and a message.
 */
namespace Artemis.Shared.Data
{
    public class BackupRestoreIssue
    {
        public BackupRestoreIssueSeverity Severity { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
