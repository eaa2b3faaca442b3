using Artemis.Shared.Data;

namespace Artemis.Shared.Api
{
    /// <summary>
    /// Signs users in to a local tenant against the users of its local database.
    /// </summary>
    public interface ILocalAuthService
    {
        /// <summary>
        /// Checks the login with its password, or with its PIN when <paramref name="isPin"/> is set.
        /// Returns null when the login fails.
        /// </summary>
        Task<LoginUserCredentials> LoginUser(string login, string password, bool isPin, string tenantId, string deviceId);

        /// <summary>Keeps the user's credentials in the preferences.</summary>
        Task SetCredentialsToPreferences(string userGuid, CredentialsTokenBase credentials);

        /// <summary>Makes the user the signed-in person; <paramref name="remember"/> keeps the user for the next start.</summary>
        Task<bool> SetUserByLoginUserCredentials(IAuthPerson personService, LoginUserCredentials credentials, bool remember);
    }
}
