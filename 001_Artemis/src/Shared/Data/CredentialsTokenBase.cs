namespace Artemis.Shared.Data
{
    /// <summary>
    /// Access and refresh token of a user or device; TokenExpiration is in Unix seconds.
    /// </summary>
    public class CredentialsTokenBase
    {
        public string Guid { get; set; }
        public string AppIdent { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public long TokenExpiration { get; set; }

        public DateTime TokenExpirationLocalDateTime => DateTimeOffset.FromUnixTimeSeconds(TokenExpiration).LocalDateTime;
    }
}
