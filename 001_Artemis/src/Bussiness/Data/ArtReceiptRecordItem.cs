/*
 * Maps one line of a receipt to its own table. It links to ArtReceipt by ReceiptGuid, which is
 * indexed, and SQLite assigns Id on insert.
 */
using SQLite;

namespace Artemis.Bussiness.Data
{
    /// <summary>
    /// One line of a receipt.
    /// </summary>
    [Table("ArtReceiptRecordItem")]
    public class ArtReceiptRecordItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string ReceiptGuid { get; set; }
        public string Plu { get; set; }
        public string Name { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TotalValue { get; set; }
    }
}
