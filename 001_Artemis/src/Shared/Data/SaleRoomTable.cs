using SQLite;

namespace Artemis.Shared.Data
{
    /// <summary>
    /// A room (no parent) or a table of a room, kept in the venue's local database; GroupId is the
    /// table's notification group in the cloud.
    /// </summary>
    [Table("SaleRoomTable")]
    public class SaleRoomTable
    {
        [PrimaryKey]
        public string Guid { get; set; }
        public string ParentGuid { get; set; }
        public string Name { get; set; }
        public int GroupId { get; set; }

        [Ignore]
        public List<SaleRoomTable> Tables { get; set; }
    }
}
