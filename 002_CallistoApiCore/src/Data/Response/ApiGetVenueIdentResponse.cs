namespace Callisto.Api.Data.Response
{
  public class ApiGetVenueIdentResponse : ApiResponseBase
  {
  }
}
