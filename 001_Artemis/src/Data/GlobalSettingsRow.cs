using SQLite;

namespace Artemis.Data
{
    /// <summary>
    /// The venue's global settings, one row in the local database.
    /// </summary>
    [Table("GlobalSettings")]
    public class GlobalSettingsRow
    {
        [PrimaryKey]
        public int Id { get; set; }
        /// <summary>The settings as JSON, read into <see cref="RawSettings"/>.</summary>
        public string Json { get; set; }
        [Ignore]
        public GlobalSettings RawSettings { get; set; }
    }
}
