// Stand-in for Microsoft.UI.Windowing.DisplayArea (a monitor's work area).
using Microsoft.Maui.Devices;
using Microsoft.UI;
using Windows.Graphics;

namespace Microsoft.UI.Windowing;

/// <summary>
/// One primary display whose work area is the main display reported by MAUI's DeviceDisplay;
/// where no display is reported the work area is empty.
/// </summary>
public sealed class DisplayArea
{
    DisplayArea(RectInt32 workArea)
    {
        WorkArea = workArea;
    }

    public RectInt32 WorkArea { get; }

    static DisplayArea Primary()
    {
        try
        {
            var info = DeviceDisplay.Current.MainDisplayInfo;
            return new DisplayArea(new RectInt32(0, 0, (int)info.Width, (int)info.Height));
        }
        catch (Exception)
        {
            return new DisplayArea(default);
        }
    }

    /// <summary>Every window is on the one display there is.</summary>
    public static DisplayArea GetFromWindowId(WindowId windowId, DisplayAreaFallback displayAreaFallback) => Primary();

    /// <summary>The display the rectangle overlaps, else the fallback (null for None).</summary>
    public static DisplayArea GetFromRect(RectInt32 rect, DisplayAreaFallback displayAreaFallback)
    {
        var primary = Primary();
        var work = primary.WorkArea;
        bool overlaps = rect.X < work.X + work.Width && work.X < rect.X + rect.Width
            && rect.Y < work.Y + work.Height && work.Y < rect.Y + rect.Height;
        return overlaps || displayAreaFallback != DisplayAreaFallback.None ? primary : null;
    }
}
