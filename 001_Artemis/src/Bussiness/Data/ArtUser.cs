using Artemis.Shared.Data;

namespace Artemis.Bussiness.Data
{
    /// <summary>
    /// A user as the author of a document.
    /// </summary>
    public class ArtUser
    {
        public ArtUser(User user)
        {
            Guid = user.Guid;
            DisplayName = user.DisplayName;
        }

        public string Guid { get; set; }
        public string DisplayName { get; set; }
    }
}
