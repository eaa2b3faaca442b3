namespace Artemis.Services
{
    /// <summary>
    /// A Sarah server found on the local network, as the LAN discovery last saw it.
    /// </summary>
    public class SarahLanServer
    {
        public string Name { get; set; }
        /// <summary>Name of the computer the server runs on.</summary>
        public string DeviceName { get; set; }
        public string Url { get; set; }
        /// <summary>Codes of the devices the server serves.</summary>
        public IReadOnlyList<string> Codes { get; set; }
        /// <summary>Codes that another server found on the network serves too.</summary>
        public IReadOnlyList<string> ConflictCodes { get; set; }
        /// <summary>The server answered an earlier search but not the last one.</summary>
        public bool IsUnreachable { get; set; }
        public DateTime? UnreachableSince { get; set; }
        public DateTime? LastSeen { get; set; }
    }
}
