/*
 * Reads screen, window, WebView and idiom details through MAUI and formats them for a menu line, a
 * status line and a debug log. Each property catches its own failures and returns an empty string
 * or 0, and the three formatters use those values to leave parts out. SmallestWidthDp and
 * AppAreaPx return fixed 0 and empty values, so their parts never appear in any output.
 */
using Microsoft.Maui.Devices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Artemis.App.Helpers;

/// <summary>
/// Info about screen (MainThread API).
/// </summary>
public static class DisplayInfoTool
{
    /// <summary>Physical panel resolution, for example 1366x768.</summary>
    public static string PanelPx
    {
        get
        {
            try
            {
                var d = DeviceDisplay.MainDisplayInfo;
                // The "0" format rounds to whole pixels; for example, 1920.0 by 1080.0 gives
                // "1920x1080".
                return string.Format(CultureInfo.InvariantCulture, "{0:0}x{1:0}", d.Width, d.Height);
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>DisplayInfo.Density. Usually 1, or for 200 % Windows scale: 2.</summary>
    public static double Density
    {
        get
        {
            try
            {
                return DeviceDisplay.MainDisplayInfo.Density;
            }
            catch (Exception)
            {
                // 0 signals failure; DensityDpi then also becomes 0, and SummaryShort omits the
                // dpi part.
                return 0;
            }
        }
    }

    /// <summary>
    /// DPI equivalent to Density: Density × 160.
    /// </summary>
    public static int DensityDpi
    {
        get
        {
            try
            {
                    // Rounded to the nearest integer; for example, Density 1.25 gives 200 and 1.5
                    // gives 240.
                    return (int)Math.Round(Density * 160);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Actual app window size in dp (Window.Width/Height).
    /// </summary>
    public static string AppAreaDp
    {
        get
        {
            try
            {
                // Only the first window of the current application is measured. With no
                // application or no window, the result is empty.
                var win = Microsoft.Maui.Controls.Application.Current?.Windows?.FirstOrDefault();
                // Both sides must be positive, so an unsized window gives an empty result rather
                // than a zero-size string.
                if (win is { Width: > 0, Height: > 0 })
                    return string.Format(
                        CultureInfo.InvariantCulture, "{0:0}x{1:0}", win.Width, win.Height);
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Smallest width in dp (sw-breakpoint like <c>@media (min-width: 600dp)</c>).
    /// Not computed on this platform, returns 0.
    /// </summary>
    public static int SmallestWidthDp
    {
        get
        {
            try
            {
                    return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    /// <summary>Physical window size in px; not computed on this platform, returns an empty string.</summary>
    public static string AppAreaPx
    {
        get
        {
            try
            {
                    return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>WebView2 Evergreen runtime version (Windows only).</summary>
    public static string WebViewVersion
    {
        get
        {
            try
            {
                // Any failure of the runtime version lookup yields an empty string, which drops
                // the WebView part from the summaries and the log.
                return Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>Orientation: Landscape or Portrait.</summary>
    public static string Orientation
    {
        get
        {
            try
            {
                return DeviceDisplay.MainDisplayInfo.Orientation.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>DeviceIdiom: Desktop, Phone, Tablet.</summary>
    public static string Idiom
    {
        get
        {
            try
            {
                return DeviceInfo.Idiom.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>One-line summary on menu — panel, dp, dpi.</summary>
    public static string SummaryShort
    {
        get
        {
            var parts = new List<string>();
            var dp = AppAreaDp;
            if (!string.IsNullOrEmpty(dp))
                parts.Add(dp + " dp");

            var dpi = DensityDpi;
            if (dpi > 0)
                parts.Add(dpi + " dpi");

            var panel = PanelPx;
            if (!string.IsNullOrEmpty(panel))
                parts.Add("panel " + panel + " px");

            // Parts keep the order dp, dpi, panel. For example, a 1280x672 window at density 1.5
            // on a 1920x1080 panel gives "1280x672 dp · 240 dpi · panel 1920x1080 px". With every
            // part missing, the result is an empty string.
            return string.Join(" · ", parts);
        }
    }

    /// <summary>Smaller status line — orientation, WebView, sw.</summary>
    public static string SummaryDetail
    {
        get
        {
            var parts = new List<string>();
            var idiom = Idiom;
            if (!string.IsNullOrEmpty(idiom))
                parts.Add(idiom);

            var orient = Orientation;
            if (!string.IsNullOrEmpty(orient))
                parts.Add(orient);

            var wv = WebViewVersion;
            if (!string.IsNullOrEmpty(wv))
                parts.Add("WebView " + wv);

            var sw = SmallestWidthDp;
            if (sw > 0)
                parts.Add("sw " + sw + "dp");

            // With no WebView version this gives, for example, "Desktop · Landscape"; the sw part
            // is skipped while SmallestWidthDp stays 0.
            return string.Join(" · ", parts);
        }
    }

    /// <summary>Multiline info for Debug log.</summary>
    public static string ForLog()
    {
        var sb = new StringBuilder();
        // The screen, density and idiom lines are always written, even when their values are empty
        // or 0, unlike the optional app-area and WebView lines.
        sb.Append("Screen: ").Append(PanelPx).Append(" px panel | ").Append(Orientation).Append("\r\n");
        // Density is printed with up to four decimals; for example, 1.25 prints as "1.25x" and 1
        // as "1x".
        sb.Append("Density: ").Append(DensityDpi).Append(" dpi (")
          .Append(Density.ToString("0.####", CultureInfo.InvariantCulture)).Append("x)\r\n");

        var dp = AppAreaDp;
        // The px and sw details are appended only inside this line, so they never appear when the
        // window size is unknown.
        if (!string.IsNullOrEmpty(dp))
        {
            sb.Append("App area: ").Append(dp).Append(" dp");
            var px = AppAreaPx;
            if (!string.IsNullOrEmpty(px))
                sb.Append(" (").Append(px).Append(" px)");
            var sw = SmallestWidthDp;
            if (sw > 0)
                sb.Append(", sw ").Append(sw).Append("dp");
            sb.Append("\r\n");
        }

        var wv = WebViewVersion;
        if (!string.IsNullOrEmpty(wv))
            sb.Append("WebView: ").Append(wv).Append("\r\n");

        sb.Append("Idiom: ").Append(Idiom).Append("\r\n");

        return sb.ToString();
    }
}
