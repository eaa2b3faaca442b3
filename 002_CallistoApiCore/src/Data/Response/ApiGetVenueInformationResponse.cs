/*
 * API response carrying a venue's name, on top of the common response base.
 */
namespace Callisto.Api.Data.Response
{
  public class ApiGetVenueInformationResponse : ApiResponseBase
  {
    public string Name { get; set; }
  }
}
