/*
 * API response carrying a venue's app ident, on top of the common response base.
 */
namespace Callisto.Api.Data.Response
{
  public class ApiGetVenueIdentResponse : ApiResponseBase
  {
    public string AppIdent { get; set; }
  }
}
