// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebViewHandler (BlazorWebView's handler; on Windows its platform view is WebView2).
using Microsoft.Maui.Handlers;
using Microsoft.UI.Xaml.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebViewHandler : ViewHandler<BlazorWebView, WebView2>
{
    public static PropertyMapper<BlazorWebView, BlazorWebViewHandler> BlazorWebViewMapper =
        new(ViewHandler.ViewMapper);

    public BlazorWebViewHandler() : base(BlazorWebViewMapper)
    {
    }

    protected override WebView2 CreatePlatformView() => new WebView2();
}
