using System.Text.Json;
using Artemis.Shared.Data;
using Microsoft.Maui.Storage;

namespace Artemis.App.Services.Auth;

/// <summary>
/// The credentials of the users who signed in on this device, kept in the preferences by user Guid.
/// </summary>
public static class IdentityStore
{
    private const string PreferenceKey = "Identities";

    /// <summary>True once any user's credentials are kept.</summary>
    public static bool HasAny => Load().Count > 0;

    public static void Save(string userGuid, CredentialsTokenBase credentials)
    {
        var identities = Load();
        identities[userGuid] = credentials;
        Preferences.Default.Set(PreferenceKey, JsonSerializer.Serialize(identities));
    }

    private static Dictionary<string, CredentialsTokenBase> Load()
        => JsonSerializer.Deserialize<Dictionary<string, CredentialsTokenBase>>(Preferences.Default.Get(PreferenceKey, "{}"));
}
