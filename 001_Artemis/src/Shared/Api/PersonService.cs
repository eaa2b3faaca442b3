using Artemis.Identity;
using Artemis.Shared.Data;

namespace Artemis.Shared.Api
{
    /// <summary>
    /// The signed-in person of the program.
    /// </summary>
    public class PersonService : IAuthPerson, IPersonService
    {
        public CredentialsTokenBase UserCredentials { get; set; }

        public void ClearUser() => UserCredentials = null;

        public bool IsPersonLogin => UserCredentials != null;
    }
}
