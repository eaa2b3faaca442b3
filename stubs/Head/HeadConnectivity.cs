// Stand-in for the Windows head's Connectivity: network access and profiles read from this machine's network interfaces.
using System.Net.NetworkInformation;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;

namespace Head
{
    /// <summary>
    /// Counts any up, non-loopback interface with a gateway as Internet; unlike MAUI on Windows,
    /// which reads Windows' connectivity level, it never reports ConstrainedInternet, and cellular
    /// links show as Unknown.
    /// </summary>
    public sealed class HeadConnectivity : IConnectivity
    {
        NetworkAccess _last;

        public HeadConnectivity()
        {
            _last = NetworkAccess;
            NetworkChange.NetworkAddressChanged += (s, e) => OnChanged();
            NetworkChange.NetworkAvailabilityChanged += (s, e) => OnChanged();
        }

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public NetworkAccess NetworkAccess
        {
            get
            {
                var up = Interfaces();
                if (up.Length == 0) return NetworkAccess.None;
                return up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0) ? NetworkAccess.Internet : NetworkAccess.Local;
            }
        }

        public IEnumerable<ConnectionProfile> ConnectionProfiles => Interfaces().Select(n => n.NetworkInterfaceType switch
        {
            NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
            NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet or NetworkInterfaceType.FastEthernetT => ConnectionProfile.Ethernet,
            _ => ConnectionProfile.Unknown,
        }).Distinct().ToList();

        static NetworkInterface[] Interfaces() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .ToArray();

        void OnChanged()
        {
            var access = NetworkAccess;
            if (access == _last) return;
            _last = access;
            var args = new ConnectivityChangedEventArgs(access, ConnectionProfiles);
            MainThread.BeginInvokeOnMainThread(() => ConnectivityChanged?.Invoke(this, args));
        }
    }
}
