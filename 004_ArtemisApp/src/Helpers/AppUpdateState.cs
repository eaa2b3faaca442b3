using Artemis.Helpers;

namespace Artemis.App.Helpers;

/// <summary>
/// Globálny stav dostupnej aktualizácie ARTEMIS (ticket #4034). Perzistovaný v Settings (SecureStorage), aby
/// prežil medzi spusteniami a po tom, čo používateľ odloží zobrazenie aktualizácie (#4418), HOME
/// znova zobrazil tlačidlo.
/// </summary>
public static class AppUpdateState
{
    /// <summary>Ako dlho po "Odložiť" aktualizáciu znovu neukazujeme.</summary>
    public const int PostponeDays = 3;

    /// <summary>Hlásená verzia (napr. "1.2.3"); prázdna/null = aktualizácia nie je dostupná.</summary>
    public static string Version => Settings.UpdateAvailableVersion;

    /// <summary>Odkaz na stiahnutie aktualizácie.</summary>
    public static string DownloadUrl => Settings.UpdateAvailableDownloadUrl;

    /// <summary>Stránka releasov (pre spätný odkaz na callout a tlačidlo).</summary>
    public static string PageUrl => Settings.UpdateAvailablePageUrl;

    /// <summary>
    /// Aktualizácia je stiahnutá a čaká len na reštart (ticket #4418).
    /// </summary>
    public static bool PendingRestart => Settings.UpdatePendingRestart;

    /// <summary>Hlásená verzia > aktuálna verzia aplikácie? Ak sa hlásená verzia nedá zistiť, vrátame false; ak sa nedá zistiť aktuálna, vrátame true.</summary>
    public static bool IsAvailable
    {
        get
        {
            var remote = Parse(Settings.UpdateAvailableVersion);
            if (remote is null) return false;
            var local = Parse(AppInfo.VersionString);
            // An unreadable local version counts any readable remote as newer. For example, remote
            // "1.3.0" against local "1.2.9" gives true.
            return local is null || remote > local;
        }
    }

    /// <summary>HOME ju má zobraziť, len ak je dostupná, ešte nečaká na reštart (<see cref="PendingRestart"/>) a vypršalo dočasné odloženie.</summary>
    public static bool ShouldPrompt => IsAvailable && !PendingRestart && DateTime.Now >= Settings.UpdatePromptPostponedTo;

    /// <summary>Zapíše aktuálny stav updatu — HOME si ho prečíta.</summary>
    public static void Store(string versionStr, string pageUrl, string downloadUrl)
    {
        // A blank version is ignored, so a check that reports nothing keeps the stored state.
        if (string.IsNullOrWhiteSpace(versionStr)) return;
        // nová verzia => čerstvé zobrazenie, zabudni odloženie aj čakanie na reštart
        if (!string.Equals(Settings.UpdateAvailableVersion, versionStr, StringComparison.OrdinalIgnoreCase))
        {
            // A new version resets both the postponement and the pending restart. The same version
            // (case-insensitive) keeps them.
            Settings.UpdatePromptPostponedTo = DateTime.MinValue;
            Settings.UpdatePendingRestart = false;
        }
        Settings.UpdateAvailableVersion = versionStr;
        // Null URLs are stored as empty strings.
        Settings.UpdateAvailablePageUrl = pageUrl ?? string.Empty;
        Settings.UpdateAvailableDownloadUrl = downloadUrl ?? string.Empty;
    }

    /// <summary>Odloží ZOBRAZENIE aktualizácie o <see cref="PostponeDays"/> (ticket #4418): tlačidlo sa znovu ukáže najskôr o tie dni.</summary>
    public static void Postpone() => Settings.UpdatePromptPostponedTo = DateTime.Now.AddDays(PostponeDays);

    /// <summary>Označí, že update je stiahnutý a čaká na reštart.</summary>
    public static void MarkPendingRestart() => Settings.UpdatePendingRestart = true;

    /// <summary>Sme v aktualizovanej aplikácii (<see cref="IsAvailable"/> == false) => vyčistí uložený stav.</summary>
    public static void CleanupIfInstalled()
    {
        // The state is cleared only when a version was stored and is no longer newer than the
        // running app, as happens after the update is installed.
        if (!string.IsNullOrWhiteSpace(Settings.UpdateAvailableVersion) && !IsAvailable)
            Clear();
    }

    public static void Clear()
    {
        Settings.UpdateAvailableVersion = string.Empty;
        Settings.UpdateAvailableDownloadUrl = string.Empty;
        Settings.UpdateAvailablePageUrl = string.Empty;
        // MinValue means no postponement, because DateTime.Now is always at or after it.
        Settings.UpdatePromptPostponedTo = DateTime.MinValue;
        Settings.UpdatePendingRestart = false;
    }

    /// <summary>SemVer-like "X.Y.Z" -> Version; prázdny / nesprávny vstup => null. Vynecháme revision.</summary>
    private static Version Parse(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (!System.Version.TryParse(value.Trim(), out var v)) return null;
        return new Version(v.Major, Math.Max(v.Minor, 0), Math.Max(v.Build, 0));
    }
}
