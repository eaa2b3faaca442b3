namespace Artemis.Shared.Data
{
    /// <summary>
    /// A file in the Google Drive backup folder, with what its backup was uploaded with.
    /// </summary>
    public class GoogleDriveFileDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime CreatedAt { get; set; }
        public string DeviceId { get; set; }
        public string AppVersion { get; set; }
        public long SizeBytes { get; set; }
    }
}
