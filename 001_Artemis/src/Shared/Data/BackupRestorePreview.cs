namespace Artemis.Shared.Data
{
    /// <summary>
    /// A backup's metadata with what restoring it would cause.
    /// </summary>
    public class BackupRestorePreview
    {
        public BackupUploadMetadataDto Metadata { get; set; }
        public List<BackupRestoreIssue> Issues { get; set; }
    }
}
