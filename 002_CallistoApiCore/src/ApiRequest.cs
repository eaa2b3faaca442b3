/*
 * Wraps a set of HTTP endpoints that share one base URL, and offers each named endpoint as a
 * synchronous and an asynchronous pair. Each pair builds a form-style parameter dictionary and
 * passes it to a shared request routine. CreateParams starts every dictionary with the device id
 * and name held by the instance, so a name set through DeviceName or UpdateDeviceName goes out
 * with every later call. The request routines send the data, read the reply as text, deserialize
 * it as JSON into the requested type and wrap it in an ApiResponse. Exceptions are caught and
 * passed to SetException instead of being thrown. When session state is on, a session cookie from
 * any reply is kept in SessionId and sent back on the next request, so all calls on one instance
 * share that session.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using Callisto.Api.Data.Request;
using Callisto.Api.Data.Response;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq;
using Callisto.Api.Core.Support;

namespace Callisto.Api.Core
{
  /// <summary>
  /// Basic calling API wrapper class
  /// </summary>
  public class ApiRequest
  {
    /// <summary>
    /// Each member's name becomes request.Method through ToString, so a member name must be a valid
    /// HTTP verb; only POST writes a request body.
    /// </summary>
    public enum HttpMethod
    {
      GET, POST
    }

    /// <summary>
    /// Sent only as the client_secret field of RefreshToken and RefreshTokenAsync.
    /// </summary>
    private const string ClientSecretValue = "CLIENT_SECRET_PLACEHOLDER";

    /// <summary>
    /// Cookie read from every reply and written back on the next request, but only while
    /// EnableSessionState is true.
    /// </summary>
    private const string AspNetCookieName = "ASP.NET_SessionId";
    /// <summary>
    /// Header added to a request only when _applicationIdent is non-empty, which only the
    /// four-argument constructor can make it.
    /// </summary>
    private const string HeaderAppIdent = "POS.AppIdent";
    /// <summary>
    /// Set only by the longer constructor and only when not blank; CreateParams sends it as
    /// device_id.
    /// </summary>
    private readonly string _deviceId;
    /// <summary>
    /// Changes through DeviceName and through UpdateDeviceName, and is read fresh by every
    /// CreateParams call.
    /// </summary>
    private string _deviceName;

    /// <summary>
    /// The constructor strips one trailing slash, so endpoint paths that begin with "/" join
    /// without a doubled slash.
    /// </summary>
    private readonly string _apiUrl;
    private readonly string _applicationIdent;

    //Public URL methods
    /// <summary>
    /// Get API url for open app with OAuth 2.0 authorization.
    /// </summary>
    /// <param name="userToken">User Token from OAuth 2.0 authorization</param>
    /// <returns></returns>
    public string GetOpenAppUrl(string userToken)
    {
      // Prepends the base URL to the path built by GetOpenAppUrlPath.
      return _apiUrl + GetOpenAppUrlPath(userToken);
    }
    /// <summary>
    /// Get API URL for authorization
    /// </summary>
    /// <param name="userToken"></param>
    /// <returns></returns>
    public string GetOpenAppUrlPath(string userToken)
    {
      // Builds the query from a one-entry UrlParamsDictionary rather than CreateParams, so this
      // link carries the token but no device_id or device_name.
      return $"/api/OpenApp?{new UrlParamsDictionary {{"access_token", userToken}}.ConvertToUrlString()}";
    }

    /// <summary>
    /// Get API url for open display with OAuth 2.0 authorization.
    /// </summary>
    /// <param name="userToken">User Token from OAuth 2.0 authorization</param>
    /// <returns></returns>
    public string GetOpenDisplayAppUrl(string userToken)
    {
      // Prepends the base URL to the path built by GetOpenDisplayAppUrlPath.
      return _apiUrl + GetOpenDisplayAppUrlPath(userToken);
    }
    /// <summary>
    /// Get API URL for display
    /// </summary>
    /// <param name="userToken"></param>
    /// <returns></returns>
    public string GetOpenDisplayAppUrlPath(string userToken)
    {
      // Like GetOpenAppUrlPath, only the access_token goes into the query, with no device fields.
      return $"/api/OpenDisplay/CustomerDisplay?{new UrlParamsDictionary {{"access_token", userToken}}.ConvertToUrlString()}";
    }

    //Basic API methods
    public ApiResponse<ApiTokenResponse> GetAccessToken(string userName, string password)
    {
      // Password grant: the grant_type value is the enum member name as text, and the server tells
      // the grants apart by it because both grants post to the same endpoint.
      var prms = CreateParams();
      prms["username"] = userName;
      prms["password"] = password;
      prms["grant_type"] = ApiLoginGrantTypes.password.ToString();

      return CreateApiRequest<ApiTokenResponse>($"{_apiUrl}/api/GetToken", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiTokenResponse>> GetAccessTokenAsync(string userName, string password)
    {
      var prms = CreateParams();
      prms["username"] = userName;
      prms["password"] = password;
      prms["grant_type"] = ApiLoginGrantTypes.password.ToString();

      // ConfigureAwait(false) lets the continuation run without going back to the caller's
      // synchronization context.
      return await CreateApiRequestAsync<ApiTokenResponse>($"{_apiUrl}/api/GetToken", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiTokenResponse> GetAccessTokenPin(string pin)
    {
      var prms = CreateParams();
      // The pin travels in the password field, and no username is sent.
      prms["password"] = pin;
      prms["grant_type"] = ApiLoginGrantTypes.pin.ToString();

      return CreateApiRequest<ApiTokenResponse>($"{_apiUrl}/api/GetToken", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiTokenResponse>> GetAccessTokenPinAsync(string pin)
    {
      var prms = CreateParams();
      prms["password"] = pin;
      prms["grant_type"] = ApiLoginGrantTypes.pin.ToString();

      return await CreateApiRequestAsync<ApiTokenResponse>($"{_apiUrl}/api/GetToken", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiTokenResponse> ValidAccessToken(string accessToken)
    {
      // The token is sent in the POST body as access_token, next to the device fields.
      var prms = CreateParams();
      prms["access_token"] = accessToken;

      return CreateApiRequest<ApiTokenResponse>($"{_apiUrl}/api/ValidToken", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiTokenResponse>> ValidAccessTokenAsync(string accessToken)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;

      return await CreateApiRequestAsync<ApiTokenResponse>($"{_apiUrl}/api/ValidToken", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiResponseBase> UpdateDeviceName(string accessToken, string deviceName)
    {
      // The name is stored before CreateParams runs, so it goes out as device_name in this request
      // and stays for later ones even if this request fails; a blank name is stored, but
      // CreateParams then leaves device_name out.
      DeviceName = deviceName;
      var prms = CreateParams();
      prms["access_token"] = accessToken;

      return CreateApiRequest<ApiResponseBase>($"{_apiUrl}/api/UpdateDevice/SetName", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiResponseBase>> UpdateDeviceNameAsync(string accessToken, string deviceName)
    {
      // Same order as the synchronous version: store the name first, then build the parameters.
      DeviceName = deviceName;
      var prms = CreateParams();
      prms["access_token"] = accessToken;

      return await CreateApiRequestAsync<ApiResponseBase>($"{_apiUrl}/api/UpdateDevice/SetName", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiResponseBase> SetDeviceConfiguration(string accessToken, string deviceCode, string deviceConfiguration)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      prms["device_code"] = deviceCode;
      // The configuration string is passed on as is under device_sett; nothing here parses or
      // checks it.
      prms["device_sett"] = deviceConfiguration;

      return CreateApiRequest<ApiResponseBase>($"{_apiUrl}/api/UpdateDevice/SetDeviceConfiguration", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiResponseBase>> SetDeviceConfigurationAsync(string accessToken, string deviceCode, string deviceConfiguration)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      prms["device_code"] = deviceCode;
      prms["device_sett"] = deviceConfiguration;

      return await CreateApiRequestAsync<ApiResponseBase>($"{_apiUrl}/api/UpdateDevice/SetDeviceConfiguration", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiGetVenueInformationResponse> GetVenueInformation(string accessToken)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;

      return CreateApiRequest<ApiGetVenueInformationResponse>($"{_apiUrl}/api/VenueInformation", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiGetVenueInformationResponse>> GetVenueInformationAsync(string accessToken)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;

      return await CreateApiRequestAsync<ApiGetVenueInformationResponse>($"{_apiUrl}/api/VenueInformation", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiGetVenueIdentResponse> GetVenueIdent(string accessToken)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;

      return CreateApiRequest<ApiGetVenueIdentResponse>($"{_apiUrl}/api/VenueInformation/Ident", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiGetVenueIdentResponse>> GetVenueIdentAsync(string accessToken)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;

      return await CreateApiRequestAsync<ApiGetVenueIdentResponse>($"{_apiUrl}/api/VenueInformation/Ident", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiResponseBase> LogEvent(string accessToken, string message, string eventData = null, int? eventTrackType = null, DateTime? eventTime = null)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      // A null message is sent as an empty string, so emsg is always present.
      prms["emsg"] = message ?? "";
      // Without an explicit type the event is sent as TraceEventType.Information, whose integer
      // value is 8.
      prms["etype"] = eventTrackType ?? (int)TraceEventType.Information;
      // Without an explicit time, the local DateTime.Now is converted by
      // ApiResponseBase.ToUnixTimestamp.
      prms["etime"] = ApiResponseBase.ToUnixTimestamp(eventTime ?? DateTime.Now);

      // Blank or whitespace-only event data is left out of the body entirely instead of being sent
      // empty.
      if (!string.IsNullOrWhiteSpace(eventData))
        prms["edata"] = eventData;

      return CreateApiRequest<ApiResponseBase>($"{_apiUrl}/api/Log", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiResponseBase>> LogEventAsync(string accessToken, string message, string eventData = null, int? eventTrackType = null, DateTime? eventTime = null)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      prms["emsg"] = message ?? "";
      prms["etype"] = eventTrackType ?? (int)TraceEventType.Information;
      prms["etime"] = ApiResponseBase.ToUnixTimestamp(eventTime ?? DateTime.Now);

      if (!string.IsNullOrWhiteSpace(eventData))
        prms["edata"] = eventData;

      return await CreateApiRequestAsync<ApiResponseBase>($"{_apiUrl}/api/Log", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiTokenResponse> SetNotificationFCMToken(string accessToken, string fcmToken)
    {
      // The two-argument form always enables notifications.
      return SetNotificationFCMToken(accessToken, fcmToken, true);
    }

    public async Task<ApiResponse<ApiTokenResponse>> SetNotificationFCMTokenAsync(string accessToken, string fcmToken)
    {
      return await SetNotificationFCMTokenAsync(accessToken, fcmToken, true).ConfigureAwait(false);
    }

    public ApiResponse<ApiTokenResponse> SetNotificationFCMToken(string accessToken, string fcmToken,
      bool enableNotify)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      // A null token is sent as an empty string.
      prms["fcmt"] = fcmToken ?? "";
      prms["enable_notify"] = enableNotify;

      return CreateApiRequest<ApiTokenResponse>($"{_apiUrl}/api/Notification/Token", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiTokenResponse>> SetNotificationFCMTokenAsync(string accessToken, string fcmToken,
      bool enableNotify)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      prms["fcmt"] = fcmToken ?? "";
      prms["enable_notify"] = enableNotify;

      return await CreateApiRequestAsync<ApiTokenResponse>($"{_apiUrl}/api/Notification/Token", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiTokenResponse> ClearNotificationFCMToken(string accessToken)
    {
      // Clearing calls the two-argument overload with a null token, so fcmt goes out empty while
      // enable_notify stays true.
      return SetNotificationFCMToken(accessToken, null);
    }

    public async Task<ApiResponse<ApiTokenResponse>> ClearNotificationFCMTokenAsync(string accessToken)
    {
      return await SetNotificationFCMTokenAsync(accessToken, null).ConfigureAwait(false);
    }

    public ApiResponse<ApiResponseBase> Ping()
    {
      // The cast picks the UrlParamsDictionary overload, since a bare null would match both
      // overloads; no parameters are sent, not even the device fields.
      return CreateApiRequest<ApiResponseBase>($"{_apiUrl}/api/Ping", HttpMethod.GET, (UrlParamsDictionary)null);
    }

    public async Task<ApiResponse<ApiResponseBase>> PingAsync()
    {
      return await CreateApiRequestAsync<ApiResponseBase>($"{_apiUrl}/api/Ping", HttpMethod.GET, (UrlParamsDictionary)null).ConfigureAwait(false);
    }

    public ApiResponse<ApiResponseBase> SetPhoneState(string accessToken, int state, string phoneNo, int phoneDirection)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      prms["state"] = state;
      // A null number is sent as an empty string; state and direction go out as plain integers.
      prms["phone_no"] = phoneNo ?? "";
      prms["phone_dir"] = phoneDirection;

      return CreateApiRequest<ApiResponseBase>($"{_apiUrl}/api/Phone/State", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiResponseBase>> SetPhoneStateAsync(string accessToken, int state, string phoneNo, int phoneDirection)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      prms["state"] = state;
      prms["phone_no"] = phoneNo ?? "";
      prms["phone_dir"] = phoneDirection;

      return await CreateApiRequestAsync<ApiResponseBase>($"{_apiUrl}/api/Phone/State", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiRegisterDeviceResponse> RegisterDevice(string userToken)
    {
      var prms = CreateParams();
      // The user token is sent under the same access_token key the other endpoints use.
      prms["access_token"] = userToken;

      return CreateApiRequest<ApiRegisterDeviceResponse>($"{_apiUrl}/api/RegisterDevice", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiRegisterDeviceResponse>> RegisterDeviceAsync(string userToken)
    {
      var prms = CreateParams();
      prms["access_token"] = userToken;

      return await CreateApiRequestAsync<ApiRegisterDeviceResponse>($"{_apiUrl}/api/RegisterDevice", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiResponseBase> LogoutUser(string userToken)
    {
      var prms = CreateParams();
      // Logout carries only the token and the device fields.
      prms["access_token"] = userToken;

      return CreateApiRequest<ApiResponseBase>($"{_apiUrl}/api/Logout", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiResponseBase>> LogoutUserAsync(string userToken)
    {
      var prms = CreateParams();
      prms["access_token"] = userToken;

      return await CreateApiRequestAsync<ApiResponseBase>($"{_apiUrl}/api/Logout", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiResponseBase> SetGPSPosition(string accessToken, double lat, double lng, double? altitude = null, DateTime? time = null)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      prms["gps_lat"] = lat;
      prms["gps_lng"] = lng;
      // Altitude is optional and is stored in the dictionary even when null; how a null value
      // appears in the body depends on ConvertToUrlString.
      prms["gps_alt"] = altitude;
      // Like LogEvent, the time defaults to the local DateTime.Now and is converted by
      // ApiResponseBase.ToUnixTimestamp.
      prms["time"] = ApiResponseBase.ToUnixTimestamp(time ?? DateTime.Now);

      return CreateApiRequest<ApiResponseBase>($"{_apiUrl}/api/Position/SetGPS", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiResponseBase>> SetGPSPositionAsync(string accessToken, double lat, double lng, double? altitude = null, DateTime? time = null)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      prms["gps_lat"] = lat;
      prms["gps_lng"] = lng;
      prms["gps_alt"] = altitude;
      prms["time"] = ApiResponseBase.ToUnixTimestamp(time ?? DateTime.Now);

      return await CreateApiRequestAsync<ApiResponseBase>($"{_apiUrl}/api/Position/SetGPS", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    public ApiResponse<ApiTokenResponse> RefreshToken(string accessToken, string deviceToken = null)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      prms["device_token"] = deviceToken;
      // The refresh request adds the class constant as client_secret next to the token and the
      // optional device token.
      prms["client_secret"] = ClientSecretValue;

      return CreateApiRequest<ApiTokenResponse>($"{_apiUrl}/api/RefreshToken", HttpMethod.POST, prms);
    }

    public async Task<ApiResponse<ApiTokenResponse>> RefreshTokenAsync(string accessToken, string deviceToken = null)
    {
      var prms = CreateParams();
      prms["access_token"] = accessToken;
      prms["device_token"] = deviceToken;
      prms["client_secret"] = ClientSecretValue;

      return await CreateApiRequestAsync<ApiTokenResponse>($"{_apiUrl}/api/RefreshToken", HttpMethod.POST, prms).ConfigureAwait(false);
    }

    /// <summary>
    /// The constructor sets it to a fixed prefix plus the assembly version; a request sends it only
    /// when it is not blank.
    /// </summary>
    public string UserAgent { get; set; }

    /// <summary>
    /// Milliseconds, given to HttpWebRequest.Timeout; the default of 5000 is five seconds, and zero
    /// or a negative value leaves the request's own default.
    /// </summary>
    public int Timeout { get; set; } = 5000;

    /// <summary>
    /// Written whenever any reply, success or error, carries the session cookie, and read when each
    /// request is built, so every call on the instance shares it.
    /// </summary>
    protected string SessionId { get; set; }

    /// <summary>
    /// When false, no cookie is sent and SessionId is neither read nor updated.
    /// </summary>
    public bool EnableSessionState { get; set; } = true;

    public ApiRequest(string apiUrl)
    {
      // Only one trailing slash is removed: a base ending in "x/" becomes "x", "x//" becomes "x/",
      // and a lone "/" becomes empty.
      if (!string.IsNullOrEmpty(apiUrl))
      {
        if (apiUrl.EndsWith("/"))
          apiUrl = apiUrl.Length > 1 ? apiUrl.Substring(0, apiUrl.Length - 1) : "";
      }
      _apiUrl = apiUrl;
      UserAgent = "Callisto Api " + GetType().Assembly.GetName().Version.ToString(3);
    }

    public ApiRequest(string apiUrl, string appIdent, string deviceId, string deviceName = null) : this(apiUrl)
    {
      // A blank app ident throws here, after the base constructor has already trimmed and stored
      // the URL.
      if (string.IsNullOrWhiteSpace(appIdent))
        throw new ArgumentNullException("AppIdent must be filled");

      _applicationIdent = appIdent;

      // Blank device values stay null, and CreateParams then leaves them out of every request.
      if (!string.IsNullOrWhiteSpace(deviceId))
        _deviceId = deviceId;
      if (!string.IsNullOrWhiteSpace(deviceName))
        _deviceName = deviceName;
    }

    #region API params

    /// <summary>
    /// Returns a new dictionary on each call, so endpoint fields added by one caller never leak
    /// into another request.
    /// </summary>
    internal UrlParamsDictionary CreateParams()
    {
      var @params = new UrlParamsDictionary();

      if (!string.IsNullOrWhiteSpace(_deviceId))
        @params["device_id"] = _deviceId;
      if (!string.IsNullOrWhiteSpace(_deviceName))
        @params["device_name"] = _deviceName;

      return @params;
    }

    public string DeviceName
    {
      get { return _deviceName; }
      set { _deviceName = value; }
    }

    #endregion

    /// <summary>
    /// The path is added to the base URL as given, so it should begin with "/"; the body goes out
    /// raw with the given content type, and no device fields are added.
    /// </summary>
    public ApiResponse<T> CreateCustomApiRequest<T>(string apiUrl, HttpMethod method, string postData = null, string dataType = "application/x-www-form-urlencoded")
    {
      return CreateApiRequest<T>(_apiUrl + apiUrl, method, postData, dataType, UserAgent, SessionId, EnableSessionState);
    }

    private ApiResponse<T> CreateApiRequest<T>(string url, HttpMethod method, UrlParamsDictionary postData = null, string dataType = "application/x-www-form-urlencoded")
    {
      // Turns the dictionary into a form string; a null dictionary gives a null body, which
      // becomes empty for POST and is ignored for GET.
      return CreateApiRequest<T>(url, method, postData?.ConvertToUrlString(), dataType, UserAgent, SessionId, EnableSessionState);
    }

    /// <summary>
    /// The user agent, session id and session flag are read from the properties at call time and
    /// passed in as arguments.
    /// </summary>
    private ApiResponse<T> CreateApiRequest<T>(string url, HttpMethod method, string postData = null, string dataType = "application/x-www-form-urlencoded", string userAgent = null, string sessionId = null, bool enableSessionState = false)
    {
      var ret = new ApiResponse<T>();

      try
      {
        var request = (HttpWebRequest) WebRequest.Create(url);

        if (!string.IsNullOrWhiteSpace(userAgent))
          request.UserAgent = userAgent;

        // Sent as a custom header instead of a form field, so GET requests such as Ping carry it
        // too.
        if (!string.IsNullOrEmpty(_applicationIdent))
          request.Headers.Add(HeaderAppIdent, _applicationIdent);

        // SessionState
        if (enableSessionState)
        {
          // Errors while setting up cookies are swallowed, so the request still goes out without a
          // session cookie.
          try
          {
            if (request.CookieContainer == null)
              request.CookieContainer = new CookieContainer();
            // The cookie's domain is set to the request host so the container sends it on this
            // request.
            if (!string.IsNullOrWhiteSpace(sessionId))
              request.CookieContainer.Add(new Cookie(AspNetCookieName, sessionId) { HttpOnly = true, Domain = request.RequestUri.Host });
          }
          catch
          {
            /* OK */
          }
        }

        request.Method = method.ToString();

        if (Timeout > 0)
          request.Timeout = Timeout;

        if (method == HttpMethod.POST)
        {
          // A null or whitespace-only body becomes empty, giving a ContentLength of 0.
          if (string.IsNullOrWhiteSpace(postData))
            postData = "";

          request.ContentType = dataType;
          // ContentLength counts UTF-8 bytes, not characters: "a=é" has 3 characters but 4 bytes.
          var byteArray = Encoding.UTF8.GetBytes(postData);
          request.ContentLength = byteArray.Length;

          // The body must be written and the stream closed before GetResponse is called.
          using (var dataStreamReq = request.GetRequestStream())
          {
            dataStreamReq.Write(byteArray, 0, byteArray.Length);
            dataStreamReq.Close();
          }
        }

        // HttpWebRequest throws a WebException for error status codes, so error replies are
        // handled in the catch block below.
        using (var response = (HttpWebResponse)request.GetResponse())
        {
          using (var responseStream = response.GetResponseStream())
          {
            using (var sr = new StreamReader(responseStream))
            {
              if (enableSessionState)
              {
                try
                {
                  if (response.Cookies != null)
                  {
                    // Only a cookie with a value replaces SessionId; a reply without the cookie
                    // keeps the previous id.
                    var sessionCookie = response.Cookies[AspNetCookieName];
                    if (sessionCookie != null && sessionCookie.Value != null)
                      SessionId = sessionCookie.Value;
                  }
                }
                catch
                {
                  /* OK */
                }
              }

              // RawResponse is set before deserialization, so when the JSON is invalid the raw
              // text is kept and the exception lands in the catch block without a status code.
              var data = sr.ReadToEnd();
              ret.RawResponse = data;
              ret.Response = JsonConvert.DeserializeObject<T>(data);
              sr.Close();
              responseStream.Close();
              response.Close();
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Every exception is recorded; the status code and error body are added only when the
        // server actually replied.
        ret.SetException(ex);

        // A reply such as 401 carries an HttpWebResponse, while a timeout or a failed connection
        // has none and leaves StatusCode unset.
        if (ex is WebException exception && exception.Response is HttpWebResponse)
        {
          ret.StatusCode = (exception.Response as HttpWebResponse).StatusCode;

          // SessionState
          if (enableSessionState)
          {
            try
            {
              // Error replies can also renew the session id.
              if ((exception.Response as HttpWebResponse).Cookies != null)
              {
                var sessionCookie = (exception.Response as HttpWebResponse).Cookies[AspNetCookieName];
                if (sessionCookie != null && sessionCookie.Value != null)
                  SessionId = sessionCookie.Value;
              }
            }
            catch
            {
              /* OK */
            }
          }

          // Parse of error API message
          try
          {
            // The error body is deserialized into the same T, so a server error payload reaches
            // the caller in Response next to the exception; a failure here is swallowed, and the
            // exception and status stay as they were.
            using (var responseStream = exception.Response.GetResponseStream())
            {
              using (var sr = new StreamReader(responseStream))
              {
                var data = sr.ReadToEnd();
                ret.RawResponse = data;
                ret.Response = JsonConvert.DeserializeObject<T>(data);
                sr.Close();
                responseStream.Close();
                exception.Response.Close();
              }
            }
          }
          catch
          {
            /* OK */
          }
        }
      }

      // A response object is always returned, and failures reach the caller only through its
      // fields.
      return ret;
    }

    private async Task<ApiResponse<T>> CreateApiRequestAsync<T>(string url, HttpMethod method, UrlParamsDictionary postData = null, string dataType = "application/x-www-form-urlencoded")
    {
      // Same flattening as the synchronous wrapper, with the property values read before the
      // await.
      return await CreateApiRequestAsync<T>(url, method, postData?.ConvertToUrlString(), dataType, UserAgent, SessionId, EnableSessionState);
    }

    /// <summary>
    /// Follows the same steps and rules as the synchronous routine, using asynchronous calls for
    /// the body, the reply and reading the text.
    /// </summary>
    private async Task<ApiResponse<T>> CreateApiRequestAsync<T>(string url, HttpMethod method, string postData = null, string dataType = "application/x-www-form-urlencoded", string userAgent = null, string sessionId = null, bool enableSessionState = false)
    {
      var ret = new ApiResponse<T>();

      try
      {
        var request = (HttpWebRequest) WebRequest.Create(url);

        if (!string.IsNullOrWhiteSpace(userAgent))
          request.UserAgent = userAgent;

        if (!string.IsNullOrEmpty(_applicationIdent))
          request.Headers.Add(HeaderAppIdent, _applicationIdent);

        // SessionState
        if (enableSessionState)
        {
          try
          {
            if (request.CookieContainer == null)
              request.CookieContainer = new CookieContainer();
            if (!string.IsNullOrWhiteSpace(sessionId))
              request.CookieContainer.Add(new Cookie(AspNetCookieName, sessionId) { HttpOnly = true, Domain = request.RequestUri.Host });
          }
          catch
          {
            /* OK */
          }
        }

        request.Method = method.ToString();

        if (Timeout > 0)
          request.Timeout = Timeout;

        if (method == HttpMethod.POST)
        {
          if (string.IsNullOrWhiteSpace(postData))
            postData = "";

          request.ContentType = dataType;
          var byteArray = Encoding.UTF8.GetBytes(postData);
          request.ContentLength = byteArray.Length;

          // The using block disposes the request stream after the awaited write, before the
          // response is requested.
          using (var dataStreamReq = await request.GetRequestStreamAsync().ConfigureAwait(false))
          {
            await dataStreamReq.WriteAsync(byteArray, 0, byteArray.Length).ConfigureAwait(false);
          }
        }

        // Error status codes surface here as a WebException, as in the synchronous routine.
        using (var response = (HttpWebResponse) await request.GetResponseAsync().ConfigureAwait(false))
        {
          using (var responseStream = response.GetResponseStream())
          {
            using (var sr = new StreamReader(responseStream))
            {
              if (enableSessionState)
              {
                try
                {
                  if (response.Cookies != null)
                  {
                    var sessionCookie = response.Cookies[AspNetCookieName];
                    if (sessionCookie != null && sessionCookie.Value != null)
                      SessionId = sessionCookie.Value;
                  }
                }
                catch
                {
                  /* OK */
                }
              }

              // The text is kept in RawResponse before it is parsed, as in the synchronous
              // routine.
              var data = await sr.ReadToEndAsync().ConfigureAwait(false);
              ret.RawResponse = data;
              ret.Response = JsonConvert.DeserializeObject<T>(data);
            }
          }
        }

        
      }
      catch (Exception ex)
      {
        // Records the exception; status code, cookie and error body follow only when the server
        // replied.
        ret.SetException(ex);

        if (ex is WebException exception && exception.Response is HttpWebResponse)
        {
          ret.StatusCode = (exception.Response as HttpWebResponse).StatusCode;

          // SessionState
          if (enableSessionState)
          {
            try
            {
              if ((exception.Response as HttpWebResponse).Cookies != null)
              {
                var sessionCookie = (exception.Response as HttpWebResponse).Cookies[AspNetCookieName];
                if (sessionCookie != null && sessionCookie.Value != null)
                  SessionId = sessionCookie.Value;
              }
            }
            catch
            {
              /* OK */
            }
          }

          // Parse of error API message
          try
          {
            // Reads the error body the same way as the synchronous routine and swallows any
            // failure.
            using (var responseStream = exception.Response.GetResponseStream())
            {
              using (var sr = new StreamReader(responseStream))
              {
                var data = await sr.ReadToEndAsync().ConfigureAwait(false);
                ret.RawResponse = data;
                ret.Response = JsonConvert.DeserializeObject<T>(data);
                sr.Close();
                responseStream.Close();
                exception.Response.Close();
              }
            }
          }
          catch
          {
            /* OK */
          }
        }
      }

      // Returned whether or not the request succeeded.
      return ret;
    }
  }
}
