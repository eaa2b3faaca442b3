/*
 * API response to a device registration: an access token, its expiry in Unix seconds and the
 * device name.
 */
namespace Callisto.Api.Data.Response
{
  public class ApiRegisterDeviceResponse : ApiResponseBase
  {
    public string AccessToken { get; set; }

    /// <summary>
    /// Unix seconds.
    /// </summary>
    public long TokenExpiration { get; set; }

    public string DeviceName { get; set; }
  }
}
