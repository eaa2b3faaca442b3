using System.Globalization;
using System.Net;

namespace Callisto.Api.Core.Support
{
  /// <summary>
  /// Request parameters by name; ConvertToUrlString gives the url-encoded form (name=value&amp;...)
  /// used for query strings and form POST bodies.
  /// </summary>
  public class UrlParamsDictionary : Dictionary<string, object>
  {
    public string ConvertToUrlString()
    {
      // Values are written with the invariant culture, so 48.1 is never sent as "48,1"; a null
      // value is sent with an empty value.
      return string.Join("&", this.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(ValueToString(p.Value))));
    }

    private static string ValueToString(object value)
    {
      switch (value)
      {
        case null:
          return "";
        case bool b:
          return b ? "true" : "false";
        case IFormattable f:
          return f.ToString(null, CultureInfo.InvariantCulture);
        default:
          return value.ToString();
      }
    }
  }
}
