// Stand-in for Microsoft.UI.Xaml.Window (WinUI window, the MAUI window's platform view on Windows).
namespace Microsoft.UI.Xaml;

public class Window
{
    public UIElement Content { get; set; }
}
