// Stand-in for Microsoft.UI.Windowing.AppWindowTitleBar (caption button colors of an AppWindow).
namespace Microsoft.UI.Windowing;

public sealed class AppWindowTitleBar
{
    internal AppWindowTitleBar()
    {
    }

    /// <summary>
    /// Only stored here; WinUI repaints the caption buttons when these are set.
    /// </summary>
    public global::Windows.UI.Color? ButtonBackgroundColor { get; set; }

    public global::Windows.UI.Color? ButtonInactiveBackgroundColor { get; set; }

    public global::Windows.UI.Color? ButtonForegroundColor { get; set; }

    public global::Windows.UI.Color? ButtonInactiveForegroundColor { get; set; }

    public global::Windows.UI.Color? ButtonHoverBackgroundColor { get; set; }

    public global::Windows.UI.Color? ButtonHoverForegroundColor { get; set; }

    public global::Windows.UI.Color? ButtonPressedBackgroundColor { get; set; }

    public global::Windows.UI.Color? ButtonPressedForegroundColor { get; set; }
}
