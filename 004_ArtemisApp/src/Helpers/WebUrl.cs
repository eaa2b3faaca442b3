/*
 * Builds web addresses from Settings values and opens links outside the app. GetURL and GetTryURL
 * append the shared query string from GetParams, GetWebBaseUrl picks an API base in priority
 * order, and OpenURI launches the system browser. OpenIfUriIsMailtoOrPhoneNumber hands mailto, tel
 * and gps links to email, the dialer or maps. WebViewHybrid is a WebView that tracks the current
 * URL through its Navigating and Navigated events, raises swipe events when asked, forwards string
 * data to one registered callback, and passes close and reload requests to its WebViewPage.
 */
using Artemis.App.ViewModels.Base;
using Artemis.App.Views.Base;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Tools;

namespace Artemis.App.Helpers
{
    public class WebUrl
    {

        public const string PostInstallKeyRef = "pokladna2.postinstall";

        /// <summary>
        /// Read from Settings on each access, so a changed WebCoreURL affects the next built URL.
        /// </summary>
        private static string webUrl => Settings.WebCoreURL;

        public static string GetURL(string keyRef)
        {
            string route = "/go?";
            // GetParams output starts with "&", so it follows the key parameter directly. Example:
            // keyRef "a b" gives base + "/go?key=a%20b&aver=…&appLang=…&gdb=…".
            return webUrl + route + "key=" + Uri.EscapeDataString(keyRef) + GetParams();
        }

        public static string GetTryURL(string subParam = "try")
        {
            // subParam is inserted unescaped as a path segment; the query that follows starts with
            // "&" from GetParams.
            string route = "/" + subParam + "?";
            return webUrl + route + GetParams();
        }

        public static string GetOpenAppUrlPath(string userToken)
        {
            // Returns only a path and query for the caller to join to a base; a null token becomes
            // an empty access_token value.
            return "/api/OpenApp?access_token=" + Uri.EscapeDataString(userToken ?? string.Empty);
        }

        /// <summary>Zakladna URL API/webu bez koncoveho lomitka: najprv
        /// <see cref="Settings.ApiBaseUrlOverride"/>, potom Settings.ServiceURL (ak nie je app-api),
        /// inak URL tenanta.</summary>
        public static string GetWebBaseUrl()
        {
            string baseUrl = Settings.ApiBaseUrlOverride;
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                return baseUrl.TrimEnd('/');
            }

            string serviceUrl = Settings.ServiceURL;
            // A ServiceURL containing "app-api." is skipped and falls through to the tenant
            // address built from protocol, subdomain and domain.
            if (!string.IsNullOrWhiteSpace(serviceUrl) && !serviceUrl.Contains("app-api."))
            {
                return serviceUrl.TrimEnd('/');
            }

            // Unlike the two earlier branches, no trailing slash is trimmed here; the string is
            // joined exactly as stored.
            return Settings.WebCoreProtocol +
                   Settings.ActiveTenantSubdomain +
                   "." +
                   Settings.WebCoreDomain;
        }

        /// <summary>Spolocne query parametre pre web: verzia aplikacie, jazyk,
        /// GUID databazy a pri WebView priznak webView.</summary>
        public static string GetParams()
        {
            string appendParams = string.Empty;

            // The null-conditional chain yields an empty string when no version is available, so
            // "&aver=" is still appended with an empty value.
            string webSiteVersion = typeof(WebUrl)
                .Assembly?
                .GetName()?
                .Version?
                .ToString() ?? string.Empty;
            appendParams += "&aver=" + Uri.EscapeDataString(webSiteVersion);
            appendParams += "&appLang=" + Uri.EscapeDataString(Settings.CultureInfo);
            // Uri.EscapeDataString throws on null, so CultureInfo and DbGuid must be set before
            // any URL is built.
            appendParams += "&gdb=" + Uri.EscapeDataString(Settings.DbGuid);

            if (Settings.UseWebView)
                appendParams += "&webView=" + Uri.EscapeDataString("true");

            return appendParams;
        }

        public static string GetSupportParams()
        {
            string appendParams = "";
            appendParams += "&sectionp=mobile";
            // The same non-null requirement applies to the last login and subdomain.
            appendParams += "&uemail=" + Uri.EscapeDataString(Settings.ActiveTenantLastUserLogin);
            appendParams += "&appUrl=" + Uri.EscapeDataString(Settings.ActiveTenantSubdomain);
            return appendParams;
        }

        static public async Task<bool> OpenURL(string url)
        {
            // new Uri throws on a malformed or relative string; this sits outside OpenURI's try,
            // so that exception reaches the caller.
            return await OpenURI(new Uri(url));
        }

        static public async Task<bool> OpenURI(Uri uri)
        {
            try
            {
                // Any failure to launch the browser is caught and reported as false instead of
                // thrown.
                await Browser.OpenAsync(uri, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show,
                    PreferredToolbarColor = Color.FromRgb(64, 186, 49),
                    PreferredControlColor = Color.FromRgb(255, 255, 255)
                });

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static public async Task<bool> OpenIfUriIsMailtoOrPhoneNumber(Uri uri)
        {
            if (string.Equals(uri.Scheme, "mailto", StringComparison.OrdinalIgnoreCase))
            {
                // Substring(7) drops the seven characters of "mailto:"; this branch has no try, so
                // exceptions from SendEmail propagate.
                Email.SendEmail(uri.ToString().Substring(7));
                return true;
            }
            else if (string.Equals(uri.Scheme, "tel", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Substring(4) drops "tel:". A dialer failure is swallowed, the gps check then
                    // does not match, and the method returns false.
                    PhoneDialer.Open(uri.ToString().Substring(4));
                    return true;
                }
                catch { }
            }

            if (string.Equals(uri.Scheme, "gps", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // For "gps:48.1,17.1?name=Shop", AbsolutePath is "48.1,17.1" and Query is
                    // "?name=Shop"; ParseQueryString ignores the leading "?".
                    var locString = uri.AbsolutePath;
                    var locParam = HttpUtility.ParseQueryString(uri.Query);

                    Microsoft.Maui.Devices.Sensors.Location loc = null;
                    // "0,0" means no coordinates, and so does text that fails to parse, since that
                    // exception is swallowed; either way loc stays null and the address placemark
                    // is used.
                    if (locString != "0,0")
                    {
                        try
                        {
                            var locLatLon = locString.Split(',');
                            if (locLatLon.Length > 1)
                            {
                                var lat = (double)locLatLon[0].ToDecimal();
                                var lon = (double)locLatLon[1].ToDecimal();
                                loc = new Location(lat, lon);
                            }
                        }
                        catch { }
                    }

                    string nameMap = default;
                    MapLaunchOptions options = new();

                    if (locParam != null && locParam.Count > 0)
                    {
                        nameMap = locParam?.GetValues("name")?.FirstOrDefault();
                        if (nameMap == null)
                        {
                            // Concatenation turns missing parts into empty strings: only
                            // thoroughfare "Main" gives "Main, ", and neither gives ", ", which
                            // the next check rejects.
                            nameMap = locParam?.GetValues("thoroughfare")?.FirstOrDefault() + ", "
                                + locParam?.GetValues("locality")?.FirstOrDefault();
                        }

                        if (nameMap != null && nameMap != ", ")
                        {
                            options = new MapLaunchOptions
                            {
                                Name = nameMap,
                            };
                        }
                    }

                    // Compares the Location reference with null: coordinates win over the address
                    // fields.
                    if (loc != default)
                    {
                        await Microsoft.Maui.ApplicationModel.Map.OpenAsync(loc, options);
                    }
                    else
                    {
                        // Missing query keys leave the matching placemark fields null.
                        var placemark = new Placemark
                        {
                            Thoroughfare = locParam?.GetValues("thoroughfare")?.FirstOrDefault(),
                            Locality = locParam?.GetValues("locality")?.FirstOrDefault(),
                            PostalCode = locParam?.GetValues("postalcode")?.FirstOrDefault()
                        };

                        await Microsoft.Maui.ApplicationModel.Map.OpenAsync(placemark, options);
                    }

                    return true;

                }
                catch { }
            }

            // Reached for unrecognised schemes and when tel or gps handling threw.
            return false;
        }
    }

    public class WebViewHybrid : WebView
    {
        private string _url = null;
        private Action<string> action = null;

        public WebViewPageViewModel ViewModel => BindingContext as WebViewPageViewModel;

        public WebViewHybrid()
        {
            Navigated += WebViewHybrid_Navigated;
            Navigating += WebViewHybrid_Navigating;
        }

        private void WebViewHybrid_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Cleared before each navigation; an anchor-only request leaves it null, so Url reads
            // empty until Navigated sets it.
            _url = null;

            if (e != null)
            {
                if (!string.IsNullOrEmpty(e.Url)) //URL je vzdy null ak je RequestURL iba o kotvu napr. #x1. 
                {
                    _url = e.Url;
                }
            }
        }

        public string Url
        {
            // Never returns null, so callers can compare it without a null check.
            get => _url ?? string.Empty;
            set => _url = value;
        }

        private void WebViewHybrid_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Navigated overwrites any value set by Navigating or the Url setter with the final
            // address.
            _url = e.Url;
        }

        public event EventHandler SwipeDown;
        public event EventHandler SwipeTopDown;
        public event EventHandler SwipeUp;

        public void OnSwipeDown()
        {
            // Subscribers receive null event args.
            SwipeDown?.Invoke(this, null);
        }

        public void OnSwipeUp()
        {
            SwipeUp?.Invoke(this, null);
        }

        public void OnSwipeTopDown()
        {
            SwipeTopDown?.Invoke(this, null);
        }

        public void RegisterAction(Action<string> callback)
        {
            // Holds a single callback: a new registration replaces the previous one, and Cleanup
            // clears it.
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // Data arriving with no callback registered, or null data, is dropped silently.
            if (action == null || data == null)
                return;
            action(data);
        }

        public WebViewPage ViewPage { get; set; }

        public void CloseView(bool logout = false)
        {
            ViewPage?.CloseView(logout);
        }

        public void ReloadView()
        {
            // The offline flag is cleared first so the page reloads in online state.
            if (ViewPage != null && ViewPage.IsOffline)
                ViewPage.IsOffline = false;

            ViewPage?.ReloadBrowser();
        }

        public bool IsLayoutChildVisible()
        {
            return false;
        }

    }
}
