using SQLite;

namespace Artemis.Data
{
    /// <summary>
    /// An e-mail waiting to be sent (a report or a paper).
    /// </summary>
    [Table("EmailOutbox")]
    public class EmailOutboxItem
    {
        public const string KindInterval = "interval";
        public const string KindPlu = "plu";
        public const string KindPaper = "paper";

        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        [Indexed]
        public string Kind { get; set; }
        /// <summary>The report or paper the e-mail carries.</summary>
        public string SourceGuid { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>Null while waiting.</summary>
        public DateTime? SentAt { get; set; }
        public int Attempts { get; set; }
        public string LastError { get; set; }
    }
}
