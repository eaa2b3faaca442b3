using Artemis.Shared.Data;

namespace Artemis.Shared.Api
{
    /// <summary>
    /// The signed-in person's API credentials; null when nobody is signed in.
    /// </summary>
    public interface IAuthPerson
    {
        CredentialsTokenBase UserCredentials { get; }
    }
}
