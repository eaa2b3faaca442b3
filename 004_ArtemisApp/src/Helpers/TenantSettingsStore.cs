using Artemis.Data;

namespace Artemis.App.Helpers;

/// <summary>
/// The active tenant's settings as last read from its database; emptied when the database is
/// replaced, so the next read comes from the new file.
/// </summary>
internal static class TenantSettingsStore
{
    private static ApplicationSettings? _settings;

    public static void Invalidate() => _settings = null;
}
