// Stand-in for Microsoft.UI.Xaml.Controls.WebView2 (WinUI Edge WebView2 control, BlazorWebView's platform view on Windows).
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;

namespace Microsoft.UI.Xaml.Controls;

/// <summary>
/// There is no WebView2 runtime on this machine, so the control never finishes initializing:
/// CoreWebView2 stays null and CoreWebView2Initialized is not raised.
/// </summary>
public class WebView2 : Control
{
    public CoreWebView2 CoreWebView2 { get; private set; }

    public event TypedEventHandler<WebView2, CoreWebView2InitializedEventArgs> CoreWebView2Initialized;
}
