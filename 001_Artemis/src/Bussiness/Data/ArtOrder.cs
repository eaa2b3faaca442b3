using SQLite;

namespace Artemis.Bussiness.Data
{
    /// <summary>
    /// An order of a table (or a counter sale not yet paid), kept in the venue's local database.
    /// </summary>
    [Table("ArtOrder")]
    public class ArtOrder
    {
        [PrimaryKey]
        public string Guid { get; set; }
        public string TableName { get; set; }
        public string UserGuid { get; set; }
        public decimal TotalValue { get; set; }
        /// <summary>Paid or cancelled; an open order is not closed.</summary>
        public bool IsClosed { get; set; }
        public DateTime ChangedAt { get; set; }
    }
}
