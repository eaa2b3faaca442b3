using SQLite;

namespace Artemis.Bussiness.Data
{
    /// <summary>
    /// A receipt (a finished sale or a refund), kept in the venue's local database.
    /// </summary>
    [Table("ArtReceipt")]
    public class ArtReceipt
    {
        [PrimaryKey]
        public string Guid { get; set; }
        public string PaperNo { get; set; }
        [Indexed]
        public DateTime CreateDate { get; set; }
        /// <summary>The user who made the sale.</summary>
        public string UserGuid { get; set; }
        /// <summary>Value with VAT; negative for a refund.</summary>
        public decimal TotalValue { get; set; }
        /// <summary>The part paid by card; the rest was paid otherwise.</summary>
        public decimal CardValue { get; set; }
        public bool IsRefund { get; set; }
    }
}
