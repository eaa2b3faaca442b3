// Stand-in of the maker's SignalR 2 hub (PosHub): one client connection, its groups and the messages waiting for it.
using System.Text.Json.Nodes;

namespace Stubs.Server;

public class PosHubConnection
{
    private readonly object _sync = new();
    private readonly List<(long Seq, JsonNode Message)> _pending = new();
    private long _lastSeq;
    private TaskCompletionSource _arrived = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly CancellationTokenSource _aborted = new();

    public string Id { get; } = Guid.NewGuid().ToString();
    public string Token { get; } = Guid.NewGuid().ToString("N");
    public string DeviceId { get; init; }
    public HashSet<string> Groups { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Last time a transport request of the connection was seen (open transport requests keep it fresh).</summary>
    public DateTime Seen { get; set; } = DateTime.UtcNow;
    public int OpenRequests;

    public CancellationToken Aborted => _aborted.Token;
    public long LastSeq { get { lock (_sync) return _lastSeq; } }

    public void Abort() => _aborted.Cancel();

    public void Enqueue(JsonNode message)
    {
        lock (_sync)
        {
            _pending.Add((++_lastSeq, message));
            _arrived.TrySetResult();
            _arrived = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }

    /// <summary>The messages after cursor <paramref name="after"/> (the ones up to it are taken as received and dropped),
    /// waiting up to <paramref name="wait"/> for one to arrive; empty on timeout or abort.</summary>
    public async Task<List<(long Seq, JsonNode Message)>> Take(long after, TimeSpan wait, CancellationToken ct)
    {
        Task arrived;
        lock (_sync)
        {
            _pending.RemoveAll(m => m.Seq <= after);
            if (_pending.Count > 0)
                return _pending.ToList();
            arrived = _arrived.Task;
        }
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, _aborted.Token);
        await Task.WhenAny(arrived, Task.Delay(wait, cts.Token)).ConfigureAwait(false);
        lock (_sync)
            return cts.IsCancellationRequested ? new() : _pending.Where(m => m.Seq > after).ToList();
    }
}
