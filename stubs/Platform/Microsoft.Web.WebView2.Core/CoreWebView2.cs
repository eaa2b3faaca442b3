// Stand-in for Microsoft.Web.WebView2.Core.CoreWebView2 (the browser core behind a WebView2 control).
namespace Microsoft.Web.WebView2.Core;

public class CoreWebView2
{
    internal CoreWebView2()
    {
    }

    public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
}
