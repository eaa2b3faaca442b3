/*
 * Each property is a Get/Set pair on Preferences.Default, keyed by the property's nameof, so
 * renaming a property changes its key and leaves the stored value behind. Nothing is cached: every
 * read goes to the store and every write lands at once, so a value written anywhere is seen by the
 * next read. Defaults live only in the getters and are not written back, except DeviceID, which
 * stores the id it makes. GlobalCultureInfo uses the CultureInfo key with an empty default, so
 * with nothing stored it reads empty while CultureInfo reads en, and writing either changes both.
 * Setters store any value as given, with no range checks.
 */
using Microsoft.Maui.Storage;

namespace Artemis.App;

/// <summary>
/// The app's settings, kept in the platform preferences under the property names.
/// A missing value reads as its default, so the first start works with no settings.
/// </summary>
public static class Settings
{
    /// <summary>
    /// T must be a type the platform preferences accept, such as bool, int, double, string or
    /// DateTime, or the call fails.
    /// </summary>
    private static T Get<T>(string key, T defaultValue) => Preferences.Default.Get(key, defaultValue);
    /// <summary>
    /// Each setter call is one immediate write to the store.
    /// </summary>
    private static void Set<T>(string key, T value) => Preferences.Default.Set(key, value);

    public static int AppThemePreference { get => Get(nameof(AppThemePreference), 0); set => Set(nameof(AppThemePreference), value); }
    public static bool DebugMode { get => Get(nameof(DebugMode), false); set => Set(nameof(DebugMode), value); }
    /// <summary>
    /// ClearActiveTenantScreenLock further down only resets this one key.
    /// </summary>
    public static bool ActiveTenantScreenLocked { get => Get(nameof(ActiveTenantScreenLocked), false); set => Set(nameof(ActiveTenantScreenLocked), value); }
    public static string ActiveTenantSubdomain { get => Get(nameof(ActiveTenantSubdomain), string.Empty); set => Set(nameof(ActiveTenantSubdomain), value); }

    /// <summary>Legislation of the venue: 1 is Czech, any other value Slovak.</summary>
    public static int Legislation { get => Get(nameof(Legislation), 0); set => Set(nameof(Legislation), value); }

    /// <summary>
    /// ServiceURL, AppIdent and DeviceID are what ApiSyncService passes to every ApiRequest, so
    /// changing them changes where all sync calls go and how they identify the device.
    /// </summary>
    public static string ServiceURL { get => Get(nameof(ServiceURL), string.Empty); set => Set(nameof(ServiceURL), value); }
    public static string AppIdent { get => Get(nameof(AppIdent), string.Empty); set => Set(nameof(AppIdent), value); }
    public static string DeviceName { get => Get(nameof(DeviceName), string.Empty); set => Set(nameof(DeviceName), value); }

    /// <summary>Id of this installation, made at the first read and kept.</summary>
    public static string DeviceID
    {
        get
        {
            // An empty stored id counts as missing. The first read stores a new GUID, and setting
            // the property to empty makes the next read generate a fresh one.
            string id = Get(nameof(DeviceID), string.Empty);
            if (string.IsNullOrEmpty(id))
                Set(nameof(DeviceID), id = Guid.NewGuid().ToString());
            return id;
        }
        set => Set(nameof(DeviceID), value);
    }

    /// <summary>
    /// On by default, as are UsageAdvisorEnabled, AllowCloudSync, CheckUpdate and
    /// IsWebBrowserAvailable; most other switches here start off.
    /// </summary>
    public static bool SendCrashAutomatic { get => Get(nameof(SendCrashAutomatic), true); set => Set(nameof(SendCrashAutomatic), value); }
    public static string SupportAutoReportDay { get => Get(nameof(SupportAutoReportDay), string.Empty); set => Set(nameof(SupportAutoReportDay), value); }
    public static int SupportAutoReportCount { get => Get(nameof(SupportAutoReportCount), 0); set => Set(nameof(SupportAutoReportCount), value); }
    public static bool UsageAdvisorEnabled { get => Get(nameof(UsageAdvisorEnabled), true); set => Set(nameof(UsageAdvisorEnabled), value); }

    /// <summary>
    /// The window position and size below read 0 until first written, and HasWindowState also
    /// starts false.
    /// </summary>
    public static bool HasWindowState { get => Get(nameof(HasWindowState), false); set => Set(nameof(HasWindowState), value); }
    public static double WindowX { get => Get(nameof(WindowX), 0d); set => Set(nameof(WindowX), value); }
    public static double WindowY { get => Get(nameof(WindowY), 0d); set => Set(nameof(WindowY), value); }
    public static double WindowWidth { get => Get(nameof(WindowWidth), 0d); set => Set(nameof(WindowWidth), value); }
    public static double WindowHeight { get => Get(nameof(WindowHeight), 0d); set => Set(nameof(WindowHeight), value); }
    public static bool WindowIsMaximized { get => Get(nameof(WindowIsMaximized), false); set => Set(nameof(WindowIsMaximized), value); }
    /// <summary>
    /// DesktopShortcutHelper sets this only after the shortcut file is written; while it is false,
    /// each call of that helper tries again.
    /// </summary>
    public static bool DesktopShortcutCreated { get => Get(nameof(DesktopShortcutCreated), false); set => Set(nameof(DesktopShortcutCreated), value); }
    /// <summary>Language code of the app (en, sk, cs).</summary>
    public static string CultureInfo { get => Get(nameof(CultureInfo), "en"); set => Set(nameof(CultureInfo), value); }
    public static bool ServicesIsInited { get => Get(nameof(ServicesIsInited), false); set => Set(nameof(ServicesIsInited), value); }
    /// <summary>
    /// NotifyService.AllowCloudSync reads this live on every access.
    /// </summary>
    public static bool AllowCloudSync { get => Get(nameof(AllowCloudSync), true); set => Set(nameof(AllowCloudSync), value); }
    public static bool PostInstallRegistrationDone { get => Get(nameof(PostInstallRegistrationDone), false); set => Set(nameof(PostInstallRegistrationDone), value); }
    public static string LoginFormName { get => Get(nameof(LoginFormName), string.Empty); set => Set(nameof(LoginFormName), value); }
    public static string WebCoreURL { get => Get(nameof(WebCoreURL), string.Empty); set => Set(nameof(WebCoreURL), value); }
    public static string ApiBaseUrlOverride { get => Get(nameof(ApiBaseUrlOverride), string.Empty); set => Set(nameof(ApiBaseUrlOverride), value); }
    /// <summary>
    /// The default already ends in ://, so a domain such as WebCoreDomain can be appended directly.
    /// </summary>
    public static string WebCoreProtocol { get => Get(nameof(WebCoreProtocol), "https://"); set => Set(nameof(WebCoreProtocol), value); }
    public static string WebCoreDomain { get => Get(nameof(WebCoreDomain), string.Empty); set => Set(nameof(WebCoreDomain), value); }
    public static string DbGuid { get => Get(nameof(DbGuid), string.Empty); set => Set(nameof(DbGuid), value); }
    public static bool UseWebView { get => Get(nameof(UseWebView), false); set => Set(nameof(UseWebView), value); }
    public static string ActiveTenantLastUserLogin { get => Get(nameof(ActiveTenantLastUserLogin), string.Empty); set => Set(nameof(ActiveTenantLastUserLogin), value); }
    /// <summary>Address of the Sarah server set by hand (used while LAN discovery is off).</summary>
    public static string SarahUrlEndpoint { get => Get(nameof(SarahUrlEndpoint), string.Empty); set => Set(nameof(SarahUrlEndpoint), value); }
    /// <summary>
    /// SarahLanDiscovery reads this live during searches, but its event subscription and server
    /// list follow a change only when ApplyModeChangeAsync runs.
    /// </summary>
    public static bool SarahLanDiscovery { get => Get(nameof(SarahLanDiscovery), false); set => Set(nameof(SarahLanDiscovery), value); }
    /// <summary>UDP port the Sarah servers answer LAN searches on.</summary>
    public static int SarahLanDiscoveryPort { get => Get(nameof(SarahLanDiscoveryPort), 21209); set => Set(nameof(SarahLanDiscoveryPort), value); }
    public static string SupportEmail { get => Get(nameof(SupportEmail), string.Empty); set => Set(nameof(SupportEmail), value); }
    public static string UpdateAvailableVersion { get => Get(nameof(UpdateAvailableVersion), string.Empty); set => Set(nameof(UpdateAvailableVersion), value); }
    public static string UpdateAvailableDownloadUrl { get => Get(nameof(UpdateAvailableDownloadUrl), string.Empty); set => Set(nameof(UpdateAvailableDownloadUrl), value); }
    public static string UpdateAvailablePageUrl { get => Get(nameof(UpdateAvailablePageUrl), string.Empty); set => Set(nameof(UpdateAvailablePageUrl), value); }
    public static bool UpdatePendingRestart { get => Get(nameof(UpdatePendingRestart), false); set => Set(nameof(UpdatePendingRestart), value); }
    /// <summary>
    /// Date settings default to DateTime.MinValue, earlier than any real time, so an unset date
    /// compares as long past.
    /// </summary>
    public static DateTime UpdatePromptPostponedTo { get => Get(nameof(UpdatePromptPostponedTo), DateTime.MinValue); set => Set(nameof(UpdatePromptPostponedTo), value); }
    public static DateTime LastBackupAt { get => Get(nameof(LastBackupAt), DateTime.MinValue); set => Set(nameof(LastBackupAt), value); }
    public static string UsageAdvisorTipsState { get => Get(nameof(UsageAdvisorTipsState), string.Empty); set => Set(nameof(UsageAdvisorTipsState), value); }
    /// <summary>
    /// The default 7 is what BackupLocalDataJob passes as keep count until the value is changed.
    /// </summary>
    public static int LocalBackupKeepCount { get => Get(nameof(LocalBackupKeepCount), 7); set => Set(nameof(LocalBackupKeepCount), value); }
    public static bool BackupIncludeLogs { get => Get(nameof(BackupIncludeLogs), false); set => Set(nameof(BackupIncludeLogs), value); }
    public static bool LocalBackupAutoEnabled { get => Get(nameof(LocalBackupAutoEnabled), false); set => Set(nameof(LocalBackupAutoEnabled), value); }
    public static int LocalBackupMode { get => Get(nameof(LocalBackupMode), 0); set => Set(nameof(LocalBackupMode), value); }
    public static int LocalBackupIntervalDays { get => Get(nameof(LocalBackupIntervalDays), 1); set => Set(nameof(LocalBackupIntervalDays), value); }
    public static int LocalBackupHour { get => Get(nameof(LocalBackupHour), 22); set => Set(nameof(LocalBackupHour), value); }
    /// <summary>
    /// Empty or whitespace makes BackupLocalDataJob fall back to the Backup folder under the app
    /// data directory.
    /// </summary>
    public static string LocalBackupFolder { get => Get(nameof(LocalBackupFolder), string.Empty); set => Set(nameof(LocalBackupFolder), value); }
    public static DateTime LastBackupAttemptAt { get => Get(nameof(LastBackupAttemptAt), DateTime.MinValue); set => Set(nameof(LastBackupAttemptAt), value); }
    public static bool LastBackupSucceeded { get => Get(nameof(LastBackupSucceeded), false); set => Set(nameof(LastBackupSucceeded), value); }
    public static int LastBackupAttemptMode { get => Get(nameof(LastBackupAttemptMode), 0); set => Set(nameof(LastBackupAttemptMode), value); }
    public static int LastBackupErrorKind { get => Get(nameof(LastBackupErrorKind), 0); set => Set(nameof(LastBackupErrorKind), value); }
    public static bool LocalGoogleDriveConnected { get => Get(nameof(LocalGoogleDriveConnected), false); set => Set(nameof(LocalGoogleDriveConnected), value); }
    /// <summary>The app's culture, kept under the key its readers use (Settings.CultureInfo).</summary>
    public static string GlobalCultureInfo { get => Get(nameof(CultureInfo), string.Empty); set => Set(nameof(CultureInfo), value); }
    public static bool AutoStart { get => Get(nameof(AutoStart), false); set => Set(nameof(AutoStart), value); }
    public static bool CheckUpdate { get => Get(nameof(CheckUpdate), true); set => Set(nameof(CheckUpdate), value); }
    public static bool IsWebBrowserAvailable { get => Get(nameof(IsWebBrowserAvailable), true); set => Set(nameof(IsWebBrowserAvailable), value); }
    public static int AnalyticsMode { get => Get(nameof(AnalyticsMode), 0); set => Set(nameof(AnalyticsMode), value); }
    public static bool UsePhoneBroadcast { get => Get(nameof(UsePhoneBroadcast), false); set => Set(nameof(UsePhoneBroadcast), value); }
    public static bool UseNFCReader { get => Get(nameof(UseNFCReader), false); set => Set(nameof(UseNFCReader), value); }
    public static bool UnattendMode { get => Get(nameof(UnattendMode), false); set => Set(nameof(UnattendMode), value); }
    public static bool HomeStatsCollapsed { get => Get(nameof(HomeStatsCollapsed), false); set => Set(nameof(HomeStatsCollapsed), value); }
    /// <summary>User kept signed in for the next start; empty after sign-out.</summary>
    public static string AlwaysLoginUserGuid { get => Get(nameof(AlwaysLoginUserGuid), string.Empty); set => Set(nameof(AlwaysLoginUserGuid), value); }
    /// <summary>
    /// Writes false at once; the other tenant settings are left as they are.
    /// </summary>
    public static void ClearActiveTenantScreenLock() => ActiveTenantScreenLocked = false;
    /// <summary>The last remote support command and its result (JSON).</summary>
    public static string SupportLastRemoteCommandJson { get => Get(nameof(SupportLastRemoteCommandJson), string.Empty); set => Set(nameof(SupportLastRemoteCommandJson), value); }
    /// <summary>
    /// Nothing in this property converts to UTC; the value is stored as the caller passes it.
    /// </summary>
    public static DateTime LastCloudContactUtc { get => Get(nameof(LastCloudContactUtc), DateTime.MinValue); set => Set(nameof(LastCloudContactUtc), value); }
}
