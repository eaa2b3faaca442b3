using SQLite;

namespace Artemis.Bussiness.Data
{
    /// <summary>
    /// An interval report (closing) of the sales in [From, To), kept in the local database.
    /// </summary>
    [Table("ArtIntervalReport")]
    public class ArtIntervalReport
    {
        [PrimaryKey]
        public string Guid { get; set; }
        /// <summary>The month as yyyyMM.</summary>
        [Indexed]
        public int Period { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public DateTime CreateDate { get; set; }
        public string AuthorGuid { get; set; }
        public string AuthorName { get; set; }
        public int ReceiptCount { get; set; }
        public int RefundCount { get; set; }
        /// <summary>Value with VAT, refunds included.</summary>
        public decimal TotalValue { get; set; }
        public decimal CardValue { get; set; }
        public decimal CashValue { get; set; }
        public decimal RefundValue { get; set; }
    }
}
