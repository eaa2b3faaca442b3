using SQLite;

namespace Artemis.Shared.Data
{
    /// <summary>
    /// An item of the goods, kept in the venue's local database in its category.
    /// </summary>
    [Table("GoodsItem")]
    public class GoodsItem
    {
        [PrimaryKey]
        public string Guid { get; set; }
        public string PLUName { get; set; }
        public string CategoryGuid { get; set; }
    }
}
