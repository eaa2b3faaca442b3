namespace Callisto.Api.Data.Response
{
  public class ApiTokenResponse : ApiResponseBase
  {
  }
}
