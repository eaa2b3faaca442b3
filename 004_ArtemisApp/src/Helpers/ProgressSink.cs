using System.Collections.Concurrent;
using Artemis.Data;
using Artemis.Shared.Services;

namespace Artemis.App.Helpers;

/// <summary>
/// Registry of progress reporters, keyed by an id handed out on registration.
/// </summary>
internal sealed class ProgressSink
{
    private readonly ConcurrentDictionary<Guid, IProgress<ProgressInfo>> _map = new();

    /// <summary>
    /// Stores <paramref name="progress"/> under <paramref name="guid"/>,
    /// or under a new id when none is given. Returns the id used.
    /// </summary>
    public Guid Register(IProgress<ProgressInfo> progress, Guid? guid = null)
    {
        Guid id = guid ?? GuidService.NewGuid();
        // The indexer overwrites any reporter already stored under this id, so registering an id
        // that is already in use replaces the old reporter instead of failing.
        _map[id] = progress;
        return id;
    }

    public bool TryGet(Guid id, out IProgress<ProgressInfo> progress)
    {
        return _map.TryGetValue(id, out progress);
    }

    public void Unregister(Guid id)
    {
        // Removing an id that is not registered does nothing.
        _map.TryRemove(id, out _);
    }

    public void UnregisterAll()
    {
        _map.Clear();
    }
}
