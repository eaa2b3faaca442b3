namespace Callisto.Api.Data.Response
{
  public class ApiResponseBase
  {
    public bool Success { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// Seconds since 1970-01-01 UTC; a local or unspecified time is taken as local time.
    /// </summary>
    public static long ToUnixTimestamp(DateTime dateTime)
    {
      return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
    }
  }
}
