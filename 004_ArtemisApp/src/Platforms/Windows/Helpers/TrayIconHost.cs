using Artemis.App.Helpers;
using Microsoft.Extensions.Logging;
using Window = Microsoft.Maui.Controls.Window;

namespace Artemis.App.Platforms.Windows.Helpers;

/// <summary>
/// Ikona v tray-i: zavretie okna ho len skryje, koniec aplikacie musi byt vyziadany.
/// </summary>
static class TrayIconHost
{
    static Window _window;

    /// <summary>Nastavi CloseApp alebo restart; az potom sa okno smie naozaj zavriet.</summary>
    internal static bool ExitRequested { get; private set; }

    /// <summary>Okno je skryte do tray-a.</summary>
    internal static bool IsHidden { get; private set; }

    internal static void MarkExitRequested() => ExitRequested = true;

    internal static void Initialize(Window window, bool startMinimized)
    {
        _window = window;
        if (startMinimized)
            HideToTray();
    }

    internal static void HideToTray()
    {
        IsHidden = true;
        WindowStateHelper.GetAppWindow(_window)?.Hide();
        LogTools.Log?.LogInformation("Tray: okno {Title} skryte do tray-a.", _window?.Title);
    }
}
