namespace Callisto.Api.Data.Response
{
  public class ApiTokenResponse : ApiResponseBase
  {
    /// <summary>
    /// The user (or device) the token is issued to.
    /// </summary>
    public string Guid { get; set; }

    public string AccessToken { get; set; }

    public string RefreshToken { get; set; }

    /// <summary>
    /// Unix seconds.
    /// </summary>
    public long TokenExpiration { get; set; }
  }
}
