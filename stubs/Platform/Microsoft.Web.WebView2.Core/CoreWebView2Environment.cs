// Stand-in for Microsoft.Web.WebView2.Core.CoreWebView2Environment (the installed WebView2 runtime).
namespace Microsoft.Web.WebView2.Core;

public class CoreWebView2Environment
{
    CoreWebView2Environment()
    {
    }

    /// <summary>Like the real call without an installed runtime: there is no WebView2 runtime here.</summary>
    public static string GetAvailableBrowserVersionString()
        => throw new PlatformNotSupportedException("No WebView2 runtime is installed on this machine.");
}
