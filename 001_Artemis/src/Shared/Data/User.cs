using SQLite;

namespace Artemis.Shared.Data
{
    /// <summary>
    /// A person who can sign in to the venue, kept in the venue's local database.
    /// Password and PIN are stored only as hashes (<see cref="Artemis.Helpers.LocalSecretHasher"/>).
    /// </summary>
    [Table("User")]
    public class User
    {
        [PrimaryKey]
        public string Guid { get; set; }
        [Indexed]
        public string Login { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        /// <summary>Role level; a higher number is a higher role.</summary>
        public int PersonType { get; set; }
        public bool Active { get; set; }
        public string PasswordHash { get; set; }
        public string PinHash { get; set; }
    }
}
