using SQLite;

namespace Artemis.Data
{
    /// <summary>
    /// The venue's settings, one row in the local database.
    /// </summary>
    [Table("ApplicationSettings")]
    public class ApplicationSettings
    {
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>The venue is a restaurant (tables and orders), otherwise a store.</summary>
        public bool IsRestaurant { get; set; }
    }
}
