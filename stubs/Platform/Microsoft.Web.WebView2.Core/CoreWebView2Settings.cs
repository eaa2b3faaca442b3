// Stand-in for Microsoft.Web.WebView2.Core.CoreWebView2Settings (per-view browser settings).
namespace Microsoft.Web.WebView2.Core;

public class CoreWebView2Settings
{
    internal CoreWebView2Settings()
    {
    }

    /// <summary>
    /// The defaults are WebView2's, but setting these here changes no autofill or password saving,
    /// unlike WebView2.
    /// </summary>
    public bool IsGeneralAutofillEnabled { get; set; } = true;

    public bool IsPasswordAutosaveEnabled { get; set; }
}
