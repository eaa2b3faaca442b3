/*
 * Builds a credentials token for a local tenant, copying the user guid and tenant id and putting
 * the fixed string "local" in both token fields.
 */
using Artemis.Shared.Data;

namespace Artemis.Helpers;

public static class LocalTenantCredentialsHelper
{
    public static CredentialsTokenBase CreateLocalCredentials(string userGuid, string tenantId)
    {
        var credentials =  new CredentialsTokenBase
        {
            Guid = userGuid,
            AppIdent = tenantId,
            AccessToken = "local",
            RefreshToken = "local"
        };
        // Expiry is stored as Unix seconds, set fifty years past the current UTC time.
        credentials.TokenExpiration = DateTimeOffset.UtcNow.AddYears(50).ToUnixTimeSeconds();
        return credentials;
    }
}
