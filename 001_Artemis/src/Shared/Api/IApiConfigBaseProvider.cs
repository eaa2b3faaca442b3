using Artemis.Shared.Data;

namespace Artemis.Shared.Api
{
    /// <summary>
    /// The device's API credentials.
    /// </summary>
    public interface IApiConfigBaseProvider
    {
        string AccessToken { get; }
        CredentialsTokenBase Credentials { get; }

        /// <summary>Forgets the device's credentials.</summary>
        void ClearCredentials();
        string DeviceId { get; }
        string AppIdent { get; }
    }
}
