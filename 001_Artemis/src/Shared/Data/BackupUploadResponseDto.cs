/*
 * Carries the id returned when a backup is uploaded.
 */
namespace Artemis.Shared.Data
{
    public class BackupUploadResponseDto
    {
        public string Id { get; set; }
    }
}
