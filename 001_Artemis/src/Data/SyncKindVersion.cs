using SQLite;

namespace Artemis.Data
{
    /// <summary>When a kind of data (states, users…) was last reloaded from the cloud, and its last error.</summary>
    [Table("SyncKindVersion")]
    public class SyncKindVersion
    {
        [PrimaryKey]
        public string Kind { get; set; }
        /// <summary>Unix seconds of the last successful reload; 0 never.</summary>
        public long Version { get; set; }
        public DateTime CheckedAt { get; set; }
        public string LastError { get; set; }
    }
}
