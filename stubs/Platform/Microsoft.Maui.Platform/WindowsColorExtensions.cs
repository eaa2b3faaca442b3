// Stand-in for MAUI's Windows-only Microsoft.Maui.Platform.ColorExtensions.ToWindowsColor.
namespace Microsoft.Maui.Platform;

public static class WindowsColorExtensions
{
    public static global::Windows.UI.Color ToWindowsColor(this Microsoft.Maui.Graphics.Color color)
    {
        color.ToRgba(out byte r, out byte g, out byte b, out byte a);
        return global::Windows.UI.Color.FromArgb(a, r, g, b);
    }
}
