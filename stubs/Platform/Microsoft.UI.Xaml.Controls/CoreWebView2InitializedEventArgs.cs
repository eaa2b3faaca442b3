// Stand-in for Microsoft.UI.Xaml.Controls.CoreWebView2InitializedEventArgs (result of WebView2 initialization).
namespace Microsoft.UI.Xaml.Controls;

public sealed class CoreWebView2InitializedEventArgs
{
}
