using Microsoft.Maui.Storage;

namespace Artemis.App;

/// <summary>
/// The app's settings, kept in the platform preferences under the property names.
/// A missing value reads as its default, so the first start works with no settings.
/// </summary>
public static class Settings
{
    private static T Get<T>(string key, T defaultValue) => Preferences.Default.Get(key, defaultValue);
    private static void Set<T>(string key, T value) => Preferences.Default.Set(key, value);

    public static int AppThemePreference { get => Get(nameof(AppThemePreference), 0); set => Set(nameof(AppThemePreference), value); }
    public static bool DebugMode { get => Get(nameof(DebugMode), false); set => Set(nameof(DebugMode), value); }
    public static bool ActiveTenantScreenLocked { get => Get(nameof(ActiveTenantScreenLocked), false); set => Set(nameof(ActiveTenantScreenLocked), value); }
    public static string ActiveTenantSubdomain { get => Get(nameof(ActiveTenantSubdomain), string.Empty); set => Set(nameof(ActiveTenantSubdomain), value); }

    /// <summary>Legislation of the venue: 1 is Czech, any other value Slovak.</summary>
    public static int Legislation { get => Get(nameof(Legislation), 0); set => Set(nameof(Legislation), value); }

    public static string ServiceURL { get => Get(nameof(ServiceURL), string.Empty); set => Set(nameof(ServiceURL), value); }
    public static string AppIdent { get => Get(nameof(AppIdent), string.Empty); set => Set(nameof(AppIdent), value); }
    public static string DeviceName { get => Get(nameof(DeviceName), string.Empty); set => Set(nameof(DeviceName), value); }

    /// <summary>Id of this installation, made at the first read and kept.</summary>
    public static string DeviceID
    {
        get
        {
            string id = Get(nameof(DeviceID), string.Empty);
            if (string.IsNullOrEmpty(id))
                Set(nameof(DeviceID), id = Guid.NewGuid().ToString());
            return id;
        }
        set => Set(nameof(DeviceID), value);
    }

    public static bool SendCrashAutomatic { get => Get(nameof(SendCrashAutomatic), true); set => Set(nameof(SendCrashAutomatic), value); }
    public static string SupportAutoReportDay { get => Get(nameof(SupportAutoReportDay), string.Empty); set => Set(nameof(SupportAutoReportDay), value); }
    public static int SupportAutoReportCount { get => Get(nameof(SupportAutoReportCount), 0); set => Set(nameof(SupportAutoReportCount), value); }
    public static bool UsageAdvisorEnabled { get => Get(nameof(UsageAdvisorEnabled), true); set => Set(nameof(UsageAdvisorEnabled), value); }

    public static bool HasWindowState { get => Get(nameof(HasWindowState), false); set => Set(nameof(HasWindowState), value); }
    public static double WindowX { get => Get(nameof(WindowX), 0d); set => Set(nameof(WindowX), value); }
    public static double WindowY { get => Get(nameof(WindowY), 0d); set => Set(nameof(WindowY), value); }
    public static double WindowWidth { get => Get(nameof(WindowWidth), 0d); set => Set(nameof(WindowWidth), value); }
    public static double WindowHeight { get => Get(nameof(WindowHeight), 0d); set => Set(nameof(WindowHeight), value); }
    public static bool WindowIsMaximized { get => Get(nameof(WindowIsMaximized), false); set => Set(nameof(WindowIsMaximized), value); }
    public static bool DesktopShortcutCreated { get => Get(nameof(DesktopShortcutCreated), false); set => Set(nameof(DesktopShortcutCreated), value); }

    /// <summary>User kept signed in for the next start; empty after sign-out.</summary>
    public static string AlwaysLoginUserGuid { get => Get(nameof(AlwaysLoginUserGuid), string.Empty); set => Set(nameof(AlwaysLoginUserGuid), value); }
    /// <summary>The login last signed in with.</summary>
    public static string LoginFormName { get => Get(nameof(LoginFormName), string.Empty); set => Set(nameof(LoginFormName), value); }
    public static void ClearActiveTenantScreenLock() => ActiveTenantScreenLocked = false;
}
