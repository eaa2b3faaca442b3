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
        string DeviceId { get; }
        string AppIdent { get; }
    }
}
