using Artemis.Shared.Data;

namespace Artemis.Shared.Api
{
    /// <summary>
    /// The signed-in person of the program.
    /// </summary>
    public class PersonService : IAuthPerson
    {
        public CredentialsTokenBase UserCredentials { get; set; }
    }
}
