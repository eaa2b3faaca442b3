// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui.RootComponent (a Razor component hosted by BlazorWebView).
namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class RootComponent
{
    /// <summary>CSS selector of the host page element the component is rendered into.</summary>
    public string Selector { get; set; }

    public Type ComponentType { get; set; }

    public IDictionary<string, object> Parameters { get; set; }
}
