// Stand-in for Microsoft.Windows.AppLifecycle.AppInstance (Windows App SDK app lifecycle).
using Windows.ApplicationModel.Core;

namespace Microsoft.Windows.AppLifecycle;

public sealed class AppInstance
{
    AppInstance()
    {
    }

    /// <summary>
    /// The real call ends the process and starts it anew through the Windows App SDK runtime; it
    /// returns only on failure. Without that runtime here the restart never happens, so this
    /// returns the failure reason at once and the caller takes its own fallback.
    /// </summary>
    public static AppRestartFailureReason Restart(string arguments) => AppRestartFailureReason.Other;
}
