/*
 * Exposes API configuration and device identity by combining optional in-memory credentials with
 * values read from Settings on each access. Token properties return null while no credentials are
 * set, and AppIdent and DeviceId fall back to Settings. UpdateCredentials replaces the whole
 * object and ClearCredentials drops it.
 */
using Artemis.Shared.Api;
using Artemis.Shared.Data;
using System;

namespace Artemis.App.Helpers;

internal class DeviceSettings : IApiConfigBaseProvider, global::Artemis.Services.IDeviceSettings
{
    private CredentialsTokenBase _credentials;

    public string AccessTokenRefresh => _credentials?.RefreshToken;

    public string AccessToken => _credentials?.AccessToken;

    public string AppIdent => _credentials?.AppIdent ?? Settings.AppIdent;

    public string DeviceId => _credentials?.Guid ?? Settings.DeviceID;

    public CredentialsTokenBase Credentials => _credentials;

    public void UpdateCredentials(CredentialsTokenBase newCredentials)
    {
        _credentials = newCredentials;
    }

    public void ClearCredentials()
    {
        _credentials = null;
    }

    public string SarahUrlEndpoint => Settings.SarahUrlEndpoint;
    public bool SarahLanDiscovery => Settings.SarahLanDiscovery;

    public string DbGuid => Settings.DbGuid;
    public bool IsDebugMode => Settings.DebugMode;
    public string AppType => null;
}
