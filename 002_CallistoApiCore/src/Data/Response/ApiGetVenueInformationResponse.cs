namespace Callisto.Api.Data.Response
{
  public class ApiGetVenueInformationResponse : ApiResponseBase
  {
  }
}
