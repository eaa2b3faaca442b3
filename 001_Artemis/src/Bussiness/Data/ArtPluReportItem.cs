using SQLite;

namespace Artemis.Bussiness.Data
{
    /// <summary>
    /// One PLU of a PLU report: what was sold of it.
    /// </summary>
    [Table("ArtPluReportItem")]
    public class ArtPluReportItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string ReportGuid { get; set; }
        public string Plu { get; set; }
        public string Name { get; set; }
        public decimal Quantity { get; set; }
        public decimal TotalValue { get; set; }
    }
}
