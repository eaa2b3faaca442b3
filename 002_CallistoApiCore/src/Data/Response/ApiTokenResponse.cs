namespace Callisto.Api.Data.Response
{
  public class ApiTokenResponse : ApiResponseBase
  {
    public string AccessToken { get; set; }

    public string RefreshToken { get; set; }

    /// <summary>
    /// Unix seconds.
    /// </summary>
    public long TokenExpiration { get; set; }
  }
}
