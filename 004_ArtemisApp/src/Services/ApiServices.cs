/*
 * Wraps the ApiRequest client for the app. It keeps a core client bound to the saved service URL,
 * app ident and device id, and stamps it with a US-ASCII User-Agent describing the device, API
 * assembly and app. User token state comes from the person service and device token state from the
 * API config provider. Logout, device rename, URL ping and remote logging report their outcome
 * through TaskResultModel<bool>, most setting ErrorNo 1 on a non-success response and 999 on a
 * caught exception. Support logs go through a second client with a longer timeout, built under a
 * lock and rebuilt when the URL changes.
 */
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using Artemis.App.Helpers;
using Artemis.App.Models;
using Artemis.App.Properties;
using Callisto.Api.Core;
using Callisto.Api.Data.Response;
using Artemis.Shared.Api;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Artemis.App.Services;

public class ApiServices
{
    private static IApiConfigBaseProvider? _apiConfigBaseProvider;
    /// <summary>
    /// The static field wins when set. Otherwise the provider is resolved from
    /// AppServices.ServiceProvider on every read, so it is null while neither exists, and the
    /// device token properties then fall back to an empty string and DateTime.MinValue.
    /// </summary>
    private static IApiConfigBaseProvider? apiConfig
    {
        get
        {
            return _apiConfigBaseProvider ?? AppServices.ServiceProvider?.GetService<IApiConfigBaseProvider>();
        }
    }

    /// <summary>The device's API configuration and credentials.</summary>
    public IApiConfigBaseProvider? ConfigDeviceAuth => apiConfig;

    private readonly IAuthPerson _personService;
    private ApiRequest _coreRequest = null!;
    private string? _coreRequestUrl;
    /// <summary>
    /// Static, so all instances share the last screen description read on the main thread.
    /// </summary>
    private static string? _screenInfoCache;

    /// <summary>Timeout dedicado para envio de log de suporte.</summary>
    public const int SupportLogTimeoutMs = 60000;

    /// <summary>
    /// Separate client for support logs, created and swapped only while holding _logRequestSync.
    /// </summary>
    private ApiRequest? _logRequest;
    private string? _logRequestUrl;
    private readonly object _logRequestSync = new();

    public ApiServices(IAuthPerson personService)
    {
        _personService = personService ?? throw new ArgumentNullException(nameof(personService), "Person service cannot be null");
    }

    private ApiRequest CoreRequest
    {
        get
        {
            // Built lazily on first use, so URL, app ident and device id are read then; it is
            // rebuilt when the service URL changes, as LogRequest is.
            if (_coreRequest == null || !string.Equals(_coreRequestUrl, URL, StringComparison.OrdinalIgnoreCase))
            {
                // The assignment inside the argument records which URL this client was built for,
                // so later reads compare against it. The comparison ignores case, so changing only
                // the letter case keeps the existing client.
                _coreRequest = new ApiRequest(_coreRequestUrl = URL, AppIdent, DeviceID);
                // Passing the new client explicitly skips the CoreRequest fallback in
                // SetUserAgent, so the getter is not re-entered while it is still building.
                SetUserAgent(_coreRequest);
            }
            return _coreRequest;
        }
        set
        {
            // The replacement is kept only while _coreRequestUrl still matches URL; otherwise the
            // next read builds a fresh client over it.
            _coreRequest = value;
        }
    }

    /// <summary>
    /// Builds a "Key:value; " list. The name is Settings.DeviceName when set, else manufacturer and
    /// model. The screen part may be "?" when called off the main thread before any screen info was
    /// cached.
    /// </summary>
    public void SetUserAgent(ApiRequest? apiRequest = null)
    {
        apiRequest ??= CoreRequest;

        var agent = new StringBuilder();

        if (!string.IsNullOrEmpty(Settings.DeviceName))
            agent.Append("Name:" + Settings.DeviceName + "; ");
        else
            agent.Append("Name:" + DeviceInfo.Manufacturer + ", " + DeviceInfo.Model + "; ");

        // Version and name come from the assembly that defines ApiRequest, not from the app, so
        // the header reports the client library build.
        var apiAssembly = typeof(ApiRequest).Assembly.GetName();

        agent.Append("APIv:" + apiAssembly.Version + "; ");
        agent.Append("API:" + apiAssembly.Name + "; ");

        agent.Append("Web:" + Settings.ServiceURL + "; ");

        agent.Append("Application:" + AppInfo.Name + ", " + AppInfo.VersionString + "." + AppInfo.BuildString + "; ");
        agent.Append("Device:" + DeviceInfo.Manufacturer + ", " + DeviceInfo.Model + "; " + "Version: " + DeviceInfo.VersionString + " " + DeviceInfo.DeviceType + "; " + "Screen: " + GetScreenInfo() + "; ");

        // Header User-Agent eh restrito a US-ASCII. Normaliza para os caracteres equivalentes ASCII.
        apiRequest.UserAgent = ToAsciiHeaderValue(agent.ToString());
    }

    /// <summary>
    /// Only the main thread refreshes the cache. A screen of height 2400 and width 1080 gives
    /// "2400x1080 | Portrait", height first. A failed read keeps the previous value, and "?"
    /// appears until one read succeeds.
    /// </summary>
    private static string GetScreenInfo()
    {
        // Fora da UI thread reusa o ultimo valor conhecido.
        if (!MainThread.IsMainThread)
            return _screenInfoCache ?? "?";

        try
        {
            var screen = DeviceDisplay.MainDisplayInfo;
            _screenInfoCache = screen.Height + "x" + screen.Width + " | " + screen.Orientation;
        }
        catch (Exception)
        {
            // Display indisponivel - reusa o ultimo valor conhecido.
        }

        return _screenInfoCache ?? "?";
    }

    /// <summary>
    /// Converte o valor do User-Agent para US-ASCII seguro para o header HTTP.
    /// Remove/desfaz diacriticos (decompoe em NFD e remove marcas nao-espaciamento: "ção" -> "cao")
    /// e troca qualquer sobra nao-ASCII por '?' para nunca mais explodir a construcao do header.
    /// </summary>
    private static string ToAsciiHeaderValue(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        // FormD splits a precomposed letter such as "é" into "e" plus a separate combining mark,
        // which the loop then drops.
        string normalized = value.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(normalized.Length);
        foreach (char c in normalized)
        {
            // Descarta marca de acento combinado (diacritico isolado ao desfazer a decomposicao).
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                continue;

            // Only printable ASCII 32 to 126 survives. Tabs, newlines, DEL and letters with no
            // decomposition such as "ø" become '?', and each UTF-16 half of an emoji is replaced
            // separately, giving "??".
            sb.Append(c >= 32 && c < 127 ? c : '?');
        }

        return sb.ToString();
    }

    /// <summary>
    /// Empty when there are no user credentials, which makes IsActiveUser and HasAccessToken false.
    /// </summary>
    public string TokenUser => _personService?.UserCredentials?.AccessToken ?? String.Empty;

    /// <summary>
    /// DateTime.MinValue when credentials are missing, so any expiry check fails.
    /// </summary>
    public DateTime TokenUserExpiration => _personService?.UserCredentials?.TokenExpirationLocalDateTime ?? DateTime.MinValue;

    /// <summary>
    /// Static, and read from the device config provider rather than from the signed-in person, so
    /// device calls work with no user logged in.
    /// </summary>
    public static string TokenDevice => apiConfig?.AccessToken ?? String.Empty;

    public static DateTime TokenDeviceExpiration => apiConfig?.Credentials?.TokenExpirationLocalDateTime ?? DateTime.MinValue;

    public string URL
    {
        get => Settings.ServiceURL;
        set => Settings.ServiceURL = value;
    }

    /// <summary>
    /// Identificador do app (appIdent).
    /// </summary>
    public string AppIdent
    {
        get => Settings.AppIdent;
        set { }
    }

    public string DeviceID
    {
        get => Settings.DeviceID;
    }

    public string Message { get; set; }
    public int ErrorNo { set; get; }

    public bool IsActiveUser
    {
        // Expiration is compared in local time and is inclusive: a token expiring exactly now
        // still counts as active.
        get => !String.IsNullOrEmpty(TokenUser) && TokenUserExpiration >= DateTime.Now;
    }

    public bool IsAuthenticated => IsActiveUser;
    /// <summary>
    /// Requires an absolute, well-formed URI, so a host typed without a scheme makes this false.
    /// </summary>
    public bool HasBaseUri => Uri.IsWellFormedUriString(URL, UriKind.Absolute);
    public bool HasAuthenticatedUser => _personService?.UserCredentials != null;
    public bool HasAccessToken => !string.IsNullOrEmpty(TokenUser);
    /// <summary>A signed-in user whose calls can reach the API.</summary>
    public bool IsAuthenticatedClientAvailable => IsActiveUser && HasBaseUri;

    public bool IsActiveDevice
    {
        get => !String.IsNullOrEmpty(TokenDevice) && TokenDeviceExpiration >= DateTime.Now;
    }

    /// <summary>
    /// Returns success without calling the API when no user token is active. Local credentials are
    /// not cleared here; AppSessionService.LogoutAsync does that after this call.
    /// </summary>
    public async Task<TaskResultModel<bool>> LogoutUserAsync()
    {
        var ret = new TaskResultModel<bool>() { Response = false };

        if (!IsActiveUser)
        {
            ret.Response = true;
            ret.ErrorType = TraceEventType.Information;
            ret.Message = "User already loged out ";

            Debug.WriteLine(ret.Message);

            return ret;
        }

        // The token is captured before the await, so the server is asked to end the session that
        // was active when logout began.
        var accessToken = TokenUser;

        try
        {
            var response = await CoreRequest.LogoutUserAsync(accessToken);

            if (response.IsSuccessStatusCode)
            {
                ret.Response = true;
                ret.ErrorType = TraceEventType.Information;
                ret.Message = "User logout";
            }
            else
            {
                ret.ErrorType = TraceEventType.Error;
                ret.Message = "Bad logout data";
                ret.ErrorNo = 1;
            }
        }
        catch (Exception)
        {
            ret.ErrorType = TraceEventType.Error;
            ret.Message = "Can't logout user";
            ret.ErrorNo = 999;
        }

        return ret;
    }


    public async Task<TaskResultModel<bool>> UpdateDeviceNameAsync(string deviceName)
    {
        var ret = new TaskResultModel<bool>() { Response = false };

        // Returns Response false with no message or error number when no URL is set or the device
        // token is missing or expired.
        if (String.IsNullOrEmpty(URL) || !IsActiveDevice)
            return ret;

        try
        {
            ApiResponse<ApiResponseBase> response = await CoreRequest.UpdateDeviceNameAsync(TokenDevice, deviceName);

            if (response.IsSuccessStatusCode)
            {
                ret.Response = true;
                ret.ErrorType = TraceEventType.Information;
                ret.Message = "Device name updated";
            }
            else
            {
                ret.ErrorType = TraceEventType.Error;
                // The API's own message is appended so the caller can show the server's reason.
                ret.Message = "Can´t update device name. " + response.Message;
                ret.ErrorNo = 1;
            }
        }
        catch (Exception)
        {
            ret.ErrorType = TraceEventType.Error;
            ret.Message = AppResources.UnknowErrorExecution;
            ret.ErrorNo = 999;
        }

        return ret;
    }


    /// <summary>
    /// Testa se endereço é válido.
    /// </summary>
    public TaskResultModel<bool> IsValidURL(string url, string appIdent)
    {
        var ret = new TaskResultModel<bool>() { Response = false };

        if (string.IsNullOrEmpty(url))
            return ret;

        try
        {
            // A throwaway client tests a candidate URL and app ident with the current device id,
            // without touching CoreRequest or the saved URL, so an address can be checked before
            // it is stored. Ping is synchronous and blocks the calling thread.
            var apiRequest = new ApiRequest(url, appIdent, DeviceID);
            var response = apiRequest.Ping();

            if (response.IsSuccessStatusCode)
            {
                ret.Response = true;
                ret.ErrorType = TraceEventType.Information;
                ret.Message = "URL success Ping";
            }
            else
            {
                ret.ErrorType = TraceEventType.Error;
                ret.Message = "Invalid URL";
                ret.ErrorNo = 1;
            }
        }
        catch (Exception)
        {
            ret.ErrorType = TraceEventType.Error;
            ret.Message = "Can't valit URL";
            ret.ErrorNo = 999;
        }

        return ret;
    }
    /// <summary>
    /// Checks the saved URL and app ident, with the same blocking ping.
    /// </summary>
    public TaskResultModel<bool> IsAPIAvailable()
    {
        return IsValidURL(URL, AppIdent);
    }

    /// <summary>
    /// Uses the core client with its own timeout, unlike LogToWebSupportAsync.
    /// </summary>
    public Task<TaskResultModel<bool>> LogToWebAsync(string logSubject, string? eventData = null, TraceEventType? traceEventType = null, DateTime? eventTime = null)
        => LogToWebCoreAsync(CoreRequest, logSubject, eventData, traceEventType, eventTime);

    private ApiRequest LogRequest
    {
        get
        {
            // The lock keeps concurrent senders from each building a client and makes the URL
            // check and swap one step.
            lock (_logRequestSync)
            {
                var url = URL;
                if (_logRequest == null || !string.Equals(_logRequestUrl, url, StringComparison.OrdinalIgnoreCase))
                {
                    var req = new ApiRequest(url, AppIdent, DeviceID) { Timeout = SupportLogTimeoutMs };
                    // Reading CoreRequest may build the core client. If that throws, the log
                    // client is still used, just without a User-Agent.
                    try { req.UserAgent = CoreRequest.UserAgent; } catch { /* best-effort */ }
                    _logRequest = req;
                    _logRequestUrl = url;
                }
                return _logRequest;
            }
        }
    }

    /// <summary>Envio do log do app (log de suporte). Usa timeout dedicado e nunca lanca para a UI.</summary>
    public async Task<TaskResultModel<bool>> LogToWebSupportAsync(string logSubject, string eventData, TraceEventType traceEventType)
    {
        try
        {
            // ConfigureAwait(false) means the result may come back on a background thread, so
            // callers must marshal to the UI thread themselves.
            return await LogToWebCoreAsync(LogRequest, logSubject, eventData, traceEventType, null).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return new TaskResultModel<bool>()
            {
                Response = false,
                ErrorType = TraceEventType.Error,
                Message = "Invalid log to web. Exception: " + ex.Message,
                ErrorNo = 999
            };
        }
    }

    private async Task<TaskResultModel<bool>> LogToWebCoreAsync(ApiRequest request, string logSubject, string? eventData, TraceEventType? traceEventType, DateTime? eventTime)
    {
        var ret = new TaskResultModel<bool>() { Response = false };

        try
        {
            // A subject over 150 characters with no event data is split: a 200-character subject
            // is sent as its first 150 characters, with the full 200 as event data. When event
            // data is given, a long subject is sent unchanged. A null subject throws here and is
            // reported as ErrorNo 999.
            if (eventData == null && logSubject.Length > 150)
            {
                eventData = logSubject;
                logSubject = logSubject.Substring(0, 150);
            }

            // The user token is sent even when empty. The trace type goes over as its int value,
            // so TraceEventType.Error becomes 2 and null stays null.
            var response = await request.LogEventAsync(TokenUser, logSubject, eventData, (int?)traceEventType, eventTime).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                ret.Response = true;
                ret.ErrorType = TraceEventType.Information;
                ret.Message = "Log to web success";
            }
            else
            {
                ret.ErrorType = TraceEventType.Error;
                ret.Message = "Invalid log to web.";
            }
        }
        catch (Exception ex)
        {
            ret.ErrorType = TraceEventType.Error;
            // ToString includes the stack trace, while LogToWebSupportAsync puts only ex.Message
            // in its own failure result.
            ret.Message = "Invalid log to web. Exception: " + ex.ToString();
            ret.ErrorNo = 999;
        }

        return ret;
    }
}
