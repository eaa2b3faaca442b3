namespace Artemis.Shared.Data
{
    /// <summary>
    /// What a backup ZIP holds, as sent with it and as read from its manifest.
    /// </summary>
    public class BackupUploadMetadataDto
    {
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public string AppIdent { get; set; }
        public string AppVersion { get; set; }
        public int DbSchemaVersion { get; set; }
        public string Sha256 { get; set; }
        public long SizeBytes { get; set; }
    }
}
