/*
 * Supplies a fixed catalogue of named screen presets for debug window sizing, plus the density
 * values a picker can offer. A preset is found by exact name. A saved density is checked against
 * the option list and otherwise falls back to the preset's own density. Apply passes both to the
 * Windows window-size helper and returns whatever string that helper produces.
 */
namespace Artemis.App.Helpers;

public static class DebugScreenPresets
{
    /// <summary>
    /// Entries come from three factories: Measure takes two more numbers than Estimate, and Desktop
    /// takes no density argument. The last argument of each is free text, and callers enumerate the
    /// entries in this order.
    /// </summary>
    public static IReadOnlyList<DebugScreenPreset> Items { get; } = new List<DebugScreenPreset>
    {
        DebugScreenPreset.Measure("Sunmi P2", 720, 1440, 320, 360, 648,
            "SUNMI, P2 - EU, Android 7.1.1"),
        DebugScreenPreset.Measure("Sunmi P3 Mix", 1280, 800, 186, 1101, 640,
            "SUNMI, P3_MIX_STD, Android 13"),
        DebugScreenPreset.Measure("Sunmi D3 Mini", 1280, 800, 160, 1280, 752,
            "Sunmi, D3_MINI, Android 13"),
        DebugScreenPreset.Measure("Sunmi P3 HD", 720, 1600, 270, 427, 876,
            "SUNMI, P3HD, Android 14"),

        DebugScreenPreset.Estimate("iMin Swan 1", 1920, 1080, 160, "neostra, Swan 1, Android 11"),
        DebugScreenPreset.Estimate("iMin D1", 1280, 800, 160, "iMin, D1, Android 11"),
        DebugScreenPreset.Estimate("iMin Falcon 1", 1280, 800, 160, "neostra, I22T01, Android 11"),
        DebugScreenPreset.Estimate("iMin D4", 1920, 1080, 160, "iMin Technology, I24D02, Android 13"),

        DebugScreenPreset.Estimate("FiskalPro A8", 720, 1280, 320, "LANDI, APOS A8OVS, Android 5.1.1"),
        DebugScreenPreset.Estimate("FiskalPro N5", 720, 1280, 320, "XGD, N5, Android 7.1.2"),
        DebugScreenPreset.Estimate("FiskalPro N86", 720, 1280, 320, "sprd, N86, XAP OS V1.0"),
        DebugScreenPreset.Measure("FiskalPro N92", 720, 1600, 320, 360, 712,
            "NEXGO, N92, Android 13"),

        DebugScreenPreset.Measure("Samsung S25 Ultra", 1440, 3120, 640, 360, 780,
            "samsung, SM-S928B, Android 16"),

        DebugScreenPreset.Desktop("Windows HD", 1280, 720, "Windows, 1280x720 @100 %"),
        DebugScreenPreset.Desktop("Windows 1366", 1366, 768, "Windows, 1366x768 @100 % (bežný notebook)"),
        DebugScreenPreset.Desktop("Windows HD+", 1600, 900, "Windows, 1600x900 @100 %"),
        DebugScreenPreset.Desktop("Windows Full HD", 1920, 1080, "Windows, 1920x1080 @100 %"),
    };

    /// <summary>
    /// This must stay below Items, because static initializers run in textual order; moved above
    /// it, it would see Items as null and throw during type initialization. It merges the fixed
    /// values with every preset's density, removes duplicates and sorts the result ascending.
    /// </summary>
    public static IReadOnlyList<int> DensityDpiOptions { get; } =
        new[] { 160, 213, 240, 320, 400, 480 }
            .Concat(Items.Select(e => e.DensityDpi))
            .Distinct()
            .OrderBy(e => e)
            .ToList();

    public static string FormatDpi(int densityDpi) => $"{densityDpi} dpi";

    public static int ResolveDensityDpi(DebugScreenPreset preset, int savedDensityDpi)
    {
        // A saved value counts only if it is positive and present in DensityDpiOptions. For
        // example, 213 is kept, while 300 falls back to the preset's density, or to 320 when
        // preset is null.
        if (savedDensityDpi > 0 && DensityDpiOptions.Contains(savedDensityDpi))
            return savedDensityDpi;
        return preset?.DensityDpi ?? 320;
    }

    public static DebugScreenPreset FindByName(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        // The match is exact and case-sensitive, and an unknown name returns null.
        return Items.FirstOrDefault(e => e.Name == name);
    }

    public static bool IsSupported => true; // Windows-only build

    public static string Apply(DebugScreenPreset preset, int densityDpi)
        => Platforms.Windows.Helpers.WindowSizeHelper.Apply(preset, densityDpi);
}
