/*
 * Keeps one server list behind _sync and replaces it whole on each search rather than editing it,
 * so Servers returns a copy of the list. The server objects themselves are shared, so Merge's
 * updates to old entries also show in copies taken earlier. Searches run one at a time through a
 * one-slot semaphore, each sending the datagrams, waiting the full answer window and then merging.
 * ServersChanged fires outside the lock on the finishing thread, after a search or when
 * ApplyModeChangeAsync empties the list.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Artemis.Services;
using Sarah;

namespace Artemis.App.Services;

/// <summary>
/// Finds the Sarah servers on the local network while Settings.SarahLanDiscovery is on: it sends a
/// search datagram to the broadcast address of each network (on the loopback network to its own
/// address) and collects the servers' answers. A server that answered before and not now stays in
/// the list as unreachable; codes that two reachable servers serve are marked as conflicts. A new
/// search runs when the mode is applied and on each Sarah.GlobalSarah.RequestLanDiscoveryRefresh().
/// </summary>
public class SarahLanDiscovery : ISarahLanDiscovery
{
    /// <summary>
    /// Sent as UTF-8 bytes; servers reply with JSON that is read into Answer.
    /// </summary>
    public const string SearchMessage = "SARAH-DISCOVER";
    /// <summary>
    /// Receiving ends only when this window runs out, so every search waits the whole 1.5 seconds.
    /// </summary>
    private static readonly TimeSpan AnswerWindow = TimeSpan.FromSeconds(1.5);

    private readonly object _sync = new();
    /// <summary>
    /// One slot: concurrent SearchAsync calls queue instead of overlapping, so two merges never
    /// race on _servers.
    /// </summary>
    private readonly SemaphoreSlim _searching = new(1, 1);
    private List<SarahLanServer> _servers = new();
    /// <summary>
    /// Whether OnRefreshRequested is attached, so the handler is added or removed only on a real
    /// change and never twice.
    /// </summary>
    private bool _subscribed;

    /// <summary>
    /// Read from settings on every access, so a search that started while the mode was on still
    /// checks it again when its answers arrive.
    /// </summary>
    public bool IsLanDiscoveryMode => Settings.SarahLanDiscovery;

    public IReadOnlyList<SarahLanServer> Servers
    {
        get { lock (_sync) return _servers.ToList(); }
    }

    public event Action ServersChanged;

    /// <summary>
    /// Call after changing Settings.SarahLanDiscovery. It first brings the event subscription in
    /// line with the setting, then either starts a search or empties the list and notifies.
    /// </summary>
    public Task ApplyModeChangeAsync()
    {
        lock (_sync)
        {
            if (_subscribed != IsLanDiscoveryMode)
            {
                if (IsLanDiscoveryMode)
                    GlobalSarah.LanDiscoveryRefreshRequested += OnRefreshRequested;
                else
                    GlobalSarah.LanDiscoveryRefreshRequested -= OnRefreshRequested;
                _subscribed = IsLanDiscoveryMode;
            }
        }

        if (IsLanDiscoveryMode)
            return SearchAsync();

        lock (_sync)
            _servers = new List<SarahLanServer>();
        ServersChanged?.Invoke();
        return Task.CompletedTask;
    }

    private void OnRefreshRequested()
        => SearchAsync().ContinueWith(t => GlobalSarah.HandleException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

    private async Task SearchAsync()
    {
        await _searching.WaitAsync().ConfigureAwait(false);
        try
        {
            var answers = await CollectAnswersAsync(Settings.SarahLanDiscoveryPort).ConfigureAwait(false);
            // The mode may have been switched off during the answer window; the answers are then
            // dropped, so the list emptied by ApplyModeChangeAsync stays empty.
            if (!IsLanDiscoveryMode)
                return;
            var now = DateTime.Now;
            lock (_sync)
                _servers = Merge(_servers, answers, now);
            // Raised outside the lock, on whichever thread finished the search.
            ServersChanged?.Invoke();
        }
        finally
        {
            _searching.Release();
        }
    }

    private static List<SarahLanServer> Merge(List<SarahLanServer> known, List<SarahLanServer> answers, DateTime now)
    {
        // Answers with the same URL, compared ignoring case, keep only the first, e.g. one server
        // heard through two network addresses.
        var servers = answers.GroupBy(a => a.Url, StringComparer.OrdinalIgnoreCase).Select(g => g.First()).ToList();
        foreach (var server in servers)
            server.LastSeen = now;
        // Known servers missing from this round are kept and marked unreachable, and
        // UnreachableSince keeps its first value over repeated misses. A server that answers again
        // arrives as a new object from ReadAnswer, so its unreachable marks are gone.
        foreach (var old in known.Where(k => !servers.Any(s => string.Equals(s.Url, k.Url, StringComparison.OrdinalIgnoreCase))))
        {
            old.UnreachableSince ??= now;
            old.IsUnreachable = true;
            servers.Add(old);
        }

        var reachable = servers.Where(s => !s.IsUnreachable).ToList();
        // Example: reachable A serves [x, y], reachable B serves [Y], unreachable C serves [x]. A
        // gets [y] and B gets [Y], since codes compare ignoring case. C gets [] and causes no
        // conflict for A's x, because unreachable servers are left out on both sides.
        foreach (var server in servers)
            server.ConflictCodes = server.IsUnreachable
                ? new List<string>()
                : server.Codes.Where(c => reachable.Any(o => o != server && o.Codes.Contains(c, StringComparer.OrdinalIgnoreCase))).ToList();
        return servers;
    }

    private static async Task<List<SarahLanServer>> CollectAnswersAsync(int port)
    {
        var answers = new List<SarahLanServer>();
        // Bound to any local address on a port the system picks, which is where replies arrive;
        // EnableBroadcast is needed to send to broadcast addresses.
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
        var message = Encoding.UTF8.GetBytes(SearchMessage);
        foreach (var address in SearchAddresses())
        {
            try { await udp.SendAsync(message, new IPEndPoint(address, port)).ConfigureAwait(false); }
            catch (SocketException) { } // a network that cannot be sent to has no server to find
        }

        // The token cancels ReceiveAsync when the window ends, which is the loop's only normal
        // exit.
        using var window = new CancellationTokenSource(AnswerWindow);
        try
        {
            while (true)
            {
                var result = await udp.ReceiveAsync(window.Token).ConfigureAwait(false);
                // The server's host is taken from the sender's address, not from the datagram's
                // content.
                var server = ReadAnswer(result.Buffer, result.RemoteEndPoint.Address);
                if (server != null)
                    answers.Add(server);
            }
        }
        catch (OperationCanceledException) { }
        return answers;
    }

    private static SarahLanServer ReadAnswer(byte[] datagram, IPAddress from)
    {
        try
        {
            var answer = JsonSerializer.Deserialize<Answer>(datagram, SarahWebApi.JsonOptions);
            // A literal JSON null or a port of zero or less means the reply is not used.
            if (answer == null || answer.Port <= 0)
                return null;
            return new SarahLanServer
            {
                Name = answer.Name,
                DeviceName = answer.DeviceName,
                Url = new UriBuilder(Uri.UriSchemeHttp, from.ToString(), answer.Port).Uri.ToString().TrimEnd('/'),
                Codes = answer.Codes ?? new List<string>(),
                ConflictCodes = new List<string>(),
            };
        }
        catch (JsonException)
        {
            return null; // not a Sarah server's answer
        }
    }

    /// <summary>The broadcast address of each IPv4 network this device is on; on the loopback network its own address.</summary>
    private static IEnumerable<IPAddress> SearchAddresses()
        => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus != OperationalStatus.Down)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => n.NetworkInterfaceType == NetworkInterfaceType.Loopback ? a.Address : Broadcast(a)))
            .Distinct();

    private static IPAddress Broadcast(UnicastIPAddressInformation address)
    {
        var ip = address.Address.GetAddressBytes();
        var mask = address.IPv4Mask.GetAddressBytes();
        return new IPAddress(ip.Select((b, i) => (byte)(b | ~mask[i])).ToArray());
    }

    /// <summary>
    /// Shape of a server's JSON reply, read with SarahWebApi.JsonOptions; a missing Codes becomes
    /// an empty list in ReadAnswer.
    /// </summary>
    private sealed class Answer
    {
        public string Name { get; set; }
        public string DeviceName { get; set; }
        public int Port { get; set; }
        public List<string> Codes { get; set; }
    }
}
