/*
 * Describes a screen preset: the panel size in pixels, the density and the content size in dp.
 * Measure takes the given dp values, Desktop derives them at 160 dpi minus the taskbar and
 * caption, and Estimate divides the pixels by the density. ResolveContentDp recomputes the dp size
 * for another density, and Title and Detail build display text.
 */
using Artemis.App.Services;

namespace Artemis.App.Helpers;

/// <summary>Preset obrazovky — rozmery panela, hustota, meno a popis zariadenia.</summary>
public sealed class DebugScreenPreset
{
    /// <summary>
    /// Desktop subtracts both from the panel height, 88 px together; e.g. a 1920×1080 panel gives
    /// 1920×992 dp.
    /// </summary>
    private const int WindowsTaskbarHeight = 48;
    private const int WindowsCaptionHeight = 40;

    public string Name { get; }
    /// <summary>Šírka panela v pixeloch.</summary>
    public int PanelWidth { get; }
    /// <summary>Výška panela v pixeloch.</summary>
    public int PanelHeight { get; }
    public int DensityDpi { get; }
    /// <summary>Počet pixelov na 1 dp.</summary>
    public double Density => DensityDpi / 160d;

    public int WidthDp { get; }
    public int HeightDp { get; }

    /// <summary>True pri nameranom presete, false pri odhade.</summary>
    public bool Measured { get; }
    public string DeviceInfo { get; }

    private DebugScreenPreset(string name, int panelWidth, int panelHeight, int densityDpi,
                              int widthDp, int heightDp, bool measured, string deviceInfo)
    {
        Name        = name; PanelWidth  = panelWidth; PanelHeight  = panelHeight;
        // A zero or negative dpi becomes 160, so Density is never zero.
        DensityDpi  = densityDpi > 0 ? densityDpi : 160; WidthDp = widthDp; HeightDp = heightDp;
        Measured    = measured; DeviceInfo  = deviceInfo;
    }

    /// <summary>Namerané rozmery zariadenia.</summary>
    public static DebugScreenPreset Measure(string name, int panelWidth, int panelHeight,
                                            int densityDpi, int widthDp, int heightDp,
                                            string deviceInfo) =>
        new(name, panelWidth, panelHeight, densityDpi, widthDp, heightDp, measured: true, deviceInfo);

    /// <summary>Desktop: výška obsahu je bez taskbaru a titulku okna.</summary>
    public static DebugScreenPreset Desktop(string name, int panelWidth, int panelHeight, string deviceInfo) =>
        new(name, panelWidth, panelHeight, densityDpi: 160, panelWidth, panelHeight - WindowsTaskbarHeight - WindowsCaptionHeight,
            measured: true, deviceInfo);

    /// <summary>Odhad rozmerov v dp z rozlíšenia a hustoty.</summary>
    public static DebugScreenPreset Estimate(string name, int panelWidth, int panelHeight,
                                             int densityDpi, string deviceInfo)
    {
        // E.g. 1080×2400 px at 480 dpi gives density 3 and 360×800 dp; a dpi of 0 or less counts
        // as 160.
        double density = (densityDpi > 0 ? densityDpi : 160) / 160d;
        return new(name, panelWidth, panelHeight, densityDpi,
                   widthDp: (int)Math.Round(panelWidth / density), heightDp: (int)Math.Round(panelHeight / density),
                   measured: false, deviceInfo);
    }

    /// <summary>Pri inej hustote prepočíta rozmery v dp z rozmerov panela.</summary>
    public (int Width, int Height) ResolveContentDp(int densityDpi)
    {
        // The stored dp values are kept when no density, or the preset's own density, is asked
        // for; otherwise they come from the panel, e.g. 1080 px at 420 dpi gives 1080 / 2.625,
        // rounded to 411 dp.
        if (densityDpi <= 0 || densityDpi == DensityDpi) { return (WidthDp, HeightDp); }
        double density = densityDpi / 160d;
        return ((int)Math.Round(PanelWidth / density), (int)Math.Round(PanelHeight / density));
    }

    public string Title => $"{Name} — {WidthDp}×{HeightDp} dp";

    public string Detail
    {
        get
        {
            // The density prints with up to two decimals, e.g. 3 for 480 dpi; presets that were
            // not measured get a suffix marking them as estimates.
            return $"{PanelWidth}×{PanelHeight} px panel, {DensityDpi} dpi ({Density:0.##}×)" +
                   (Measured ? "" : " — odhad, neodmerané");
        }
    }

    public override string ToString() => Title;
}
