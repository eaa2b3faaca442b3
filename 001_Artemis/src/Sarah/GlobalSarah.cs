using System.Diagnostics;

namespace Sarah
{
    /// <summary>
    /// Process-wide entry points of the Sarah service client.
    /// </summary>
    public static class GlobalSarah
    {
        /// <summary>
        /// Raised when a new LAN search for the Sarah service is asked for.
        /// </summary>
        public static event Action LanDiscoveryRefreshRequested;

        public static void RequestLanDiscoveryRefresh()
        {
            LanDiscoveryRefreshRequested?.Invoke();
        }

        public static void HandleException(Exception ex)
        {
            Trace.TraceError("Sarah: " + ex);
        }
    }
}
