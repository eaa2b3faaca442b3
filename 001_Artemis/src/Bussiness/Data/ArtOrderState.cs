using SQLite;

namespace Artemis.Bussiness.Data
{
    /// <summary>A state an order can be in (new, to pay, done…), loaded from the cloud.</summary>
    [Table("ArtOrderState")]
    public class ArtOrderState
    {
        [PrimaryKey]
        public string Guid { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public bool IsFinal { get; set; }
    }
}
