using Artemis.App.Helpers;

namespace Artemis.App.Platforms.Windows.Helpers;

/// <summary>
/// Debug aid: sizes the app window to a device preset, so a layout can be checked at that device's
/// screen size.
/// </summary>
static class WindowSizeHelper
{
    /// <summary>
    /// Gives the main window the preset's content size in dp at the chosen density and returns what
    /// was applied, or why nothing was.
    /// </summary>
    internal static string Apply(DebugScreenPreset preset, int densityDpi)
    {
        var window = Application.Current?.Windows.FirstOrDefault();
        if (preset == null || window == null)
            return "Ziadne okno alebo preset.";

        var (width, height) = preset.ResolveContentDp(densityDpi);
        window.Width = width;
        window.Height = height;
        return $"{preset.Name}: {width}x{height} dp pri {DebugScreenPresets.FormatDpi(densityDpi)}";
    }
}
