using SQLite;

namespace Artemis.Shared.Data
{
    /// <summary>
    /// A category of the goods, kept in the venue's local database.
    /// </summary>
    [Table("GoodsCategory")]
    public class GoodsCategory
    {
        [PrimaryKey]
        public string Guid { get; set; }
        public string Name { get; set; }
    }
}
