using SQLite;

namespace Artemis.Bussiness.Data
{
    /// <summary>
    /// A PLU report: the goods sold in [From, To), by PLU; its lines are <see cref="ArtPluReportItem"/>.
    /// </summary>
    [Table("ArtPluReport")]
    public class ArtPluReport
    {
        [PrimaryKey]
        public string Guid { get; set; }
        public string PaperNo { get; set; }
        [Indexed]
        public DateTime CreateDate { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string AuthorGuid { get; set; }
        public string AuthorName { get; set; }
        public decimal TotalValue { get; set; }
        [Ignore]
        public List<ArtPluReportItem> Items { get; set; } = new();
    }
}
