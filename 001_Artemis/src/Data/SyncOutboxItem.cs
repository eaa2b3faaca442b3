using SQLite;

namespace Artemis.Data
{
    /// <summary>
    /// A local document waiting to be sent to the cloud (the sync outbox).
    /// </summary>
    [Table("SyncOutbox")]
    public class SyncOutboxItem
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        /// <summary>The kind of record (a record type number).</summary>
        [Indexed]
        public int EntityType { get; set; }
        public string EntityGuid { get; set; }
        /// <summary>The document as JSON, as it is sent.</summary>
        public string Payload { get; set; }
        public long CreatedTicks { get; set; }
        /// <summary>Null while waiting.</summary>
        public DateTime? SentAt { get; set; }
        public int Attempts { get; set; }
        public string LastError { get; set; }
    }
}
