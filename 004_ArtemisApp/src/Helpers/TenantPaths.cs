using Microsoft.Maui.Storage;

namespace Artemis.App.Helpers;

/// <summary>
/// Where the venues' local data lives in the app data folder.
/// </summary>
internal static class TenantPaths
{
    /// <summary>Folder of the venues' databases; created when missing.</summary>
    public static string GetDbFolder()
        => Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "db")).FullName;

    /// <summary>Database file name of the venue with the given app ident.</summary>
    public static string GetDataDbName(string appIdent)
        => string.IsNullOrEmpty(appIdent) ? "artemis.db" : $"artemis_{appIdent}.db";

    /// <summary>The registry of venues: the active one and their profiles.</summary>
    public static string GetTenantsFilePath() => Path.Combine(FileSystem.AppDataDirectory, "art_tenants.json");
}
