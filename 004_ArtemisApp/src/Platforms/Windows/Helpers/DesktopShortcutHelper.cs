/*
 * Writes an internet-shortcut .url file on the desktop that opens the running executable, then
 * records in settings that it exists. With no process path or desktop folder it returns without
 * setting the flag, so a later call tries again. Any exception is only logged as a warning.
 */
using Artemis.App.Helpers;
using Microsoft.Extensions.Logging;

namespace Artemis.App.Platforms.Windows.Helpers;

/// <summary>
/// Zastupca aplikacie na ploche, vytvoreny raz po instalacii.
/// </summary>
static class DesktopShortcutHelper
{
    internal static void EnsureCreatedOnce()
    {
        try
        {
            if (Settings.DesktopShortcutCreated || string.IsNullOrEmpty(Environment.ProcessPath))
                return;

            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (string.IsNullOrEmpty(desktop) || !Directory.Exists(desktop))
                return;

            File.WriteAllText(Path.Combine(desktop, AppInfo.Name + ".url"),
                "[InternetShortcut]\r\nURL=file:///" + Environment.ProcessPath.Replace('\\', '/') + "\r\n");
            // Set only after the write succeeds, so a failed write is retried on the next call.
            Settings.DesktopShortcutCreated = true;
        }
        catch (Exception ex)
        {
            LogTools.Log?.LogWarning(ex, "Zastupcu na ploche sa nepodarilo vytvorit.");
        }
    }
}
