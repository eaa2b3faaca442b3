namespace Artemis.Shared.Data
{
    /// <summary>
    /// One backup in the cloud store's list.
    /// </summary>
    public class BackupMetadataDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public string AppIdent { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
