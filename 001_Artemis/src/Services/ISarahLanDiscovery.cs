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

        /// <summary>
        /// The servers found so far; empty while the discovery mode is off.
        /// </summary>
        IReadOnlyList<SarahLanServer> Servers { get; }

        /// <summary>
        /// Raised after a search or a mode change changed <see cref="Servers"/>.
        /// </summary>
        event Action ServersChanged;
    }
}
