namespace Artemis.Shared.Data
{
    /// <summary>
    /// A file in the Google Drive backup folder.
    /// </summary>
    public class GoogleDriveFileDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
