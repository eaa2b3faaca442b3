using System.Net;

namespace Callisto.Api.Data.Response
{
  /// <summary>
  /// Result of one API call. ApiRequest never throws: a failure is stored through SetException,
  /// and StatusCode is only set when the server answered with an error status.
  /// </summary>
  public class ApiResponse<T>
  {
    private Exception _exception;

    public T Response { get; set; }

    public string RawResponse { get; set; }

    public HttpStatusCode StatusCode { get; set; }

    /// <summary>
    /// True when the call completed without an exception (an HTTP error status arrives as one).
    /// </summary>
    public bool IsSuccessStatusCode => _exception == null;

    public string Message => _exception?.Message;

    /// <summary>
    /// True when the call failed without any answer from the server (no connection).
    /// </summary>
    public bool IsOffline => _exception is WebException { Response: null } or HttpRequestException { StatusCode: null } or System.Net.Sockets.SocketException;

    public void SetException(Exception ex)
    {
      _exception = ex;
    }
  }
}
