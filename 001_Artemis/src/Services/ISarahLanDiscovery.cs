namespace Artemis.Services
{
    /// <summary>
    /// Finds the Sarah service on the local network.
    /// </summary>
    public interface ISarahLanDiscovery
    {
        /// <summary>
        /// True when the Sarah address is searched for on the LAN instead of being set by hand.
        /// </summary>
        bool IsLanDiscoveryMode { get; }

        /// <summary>
        /// Applies the current discovery mode.
        /// </summary>
        Task ApplyModeChangeAsync();
    }
}
