namespace Artemis.Shared.Data
{
    /// <summary>
    /// One backup in the cloud store's or Google Drive's list.
    /// </summary>
    public class BackupMetadataDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public string AppIdent { get; set; }
        public DateTime CreatedAt { get; set; }
        public string AppVersion { get; set; }
        public long SizeBytes { get; set; }
    }
}
