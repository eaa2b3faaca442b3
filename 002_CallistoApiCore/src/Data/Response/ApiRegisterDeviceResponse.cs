namespace Callisto.Api.Data.Response
{
  public class ApiRegisterDeviceResponse : ApiResponseBase
  {
  }
}
