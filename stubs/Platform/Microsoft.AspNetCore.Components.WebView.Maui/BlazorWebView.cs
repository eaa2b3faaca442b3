// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView (MAUI view hosting Razor components).
using System.Collections.ObjectModel;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>
/// Holds the host page and root components it is given; its handler's platform view is the
/// WebView2 stand-in, which has no browser runtime here to render them.
/// </summary>
public class BlazorWebView : View
{
    public static readonly BindableProperty HostPageProperty =
        BindableProperty.Create(nameof(HostPage), typeof(string), typeof(BlazorWebView));

    public string HostPage
    {
        get => (string)GetValue(HostPageProperty);
        set => SetValue(HostPageProperty, value);
    }

    public ObservableCollection<RootComponent> RootComponents { get; } = new();
}
