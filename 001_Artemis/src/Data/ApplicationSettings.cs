using SQLite;

namespace Artemis.Data
{
    /// <summary>
    /// The venue's settings, one row in the local database: its kind and its company.
    /// </summary>
    [Table("ApplicationSettings")]
    public class ApplicationSettings
    {
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>The venue is a restaurant (tables and orders), otherwise a store.</summary>
        public bool IsRestaurant { get; set; }

        public string CompanyName { get; set; }
        public string Ico { get; set; }
        public string Dic { get; set; }
        public string IcDph { get; set; }
        public bool IsVatPayer { get; set; }
        /// <summary>1 is Czech, 0 Slovak.</summary>
        public int Legislative { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Psc { get; set; }
        public string State { get; set; }
    }
}
