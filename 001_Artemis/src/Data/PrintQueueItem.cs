using SQLite;

namespace Artemis.Data
{
    /// <summary>
    /// A print task waiting in the venue's local print queue (a bon, a receipt or a delivery note).
    /// </summary>
    [Table("PrintQueue")]
    public class PrintQueueItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public PrintTaskKind Kind { get; set; }
        [Indexed]
        public PrintQueueState State { get; set; }
        /// <summary>What is printed, e.g. the receipt number.</summary>
        public string Title { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
