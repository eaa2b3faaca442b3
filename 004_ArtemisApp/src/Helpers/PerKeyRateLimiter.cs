namespace Artemis.App.Helpers;

/// <summary>
/// Allows at most a number of events per key within a time window (a fixed window per key). Keeps
/// at most maxKeys keys: when full, keys whose window has passed are dropped, and a new key is
/// refused while none can be.
/// </summary>
internal sealed class PerKeyRateLimiter
{
    private readonly int _perWindow;
    private readonly TimeSpan _window;
    private readonly int _maxKeys;
    private readonly Dictionary<string, (DateTime Start, int Count)> _keys = new(StringComparer.Ordinal);

    public PerKeyRateLimiter(int perWindow, TimeSpan window, int maxKeys)
    {
        _perWindow = perWindow;
        _window = window;
        _maxKeys = maxKeys;
    }

    public bool TryAcquire(string key, DateTime utcNow)
    {
        lock (_keys)
        {
            if (_keys.TryGetValue(key, out var entry) && utcNow - entry.Start < _window)
            {
                if (entry.Count >= _perWindow)
                    return false;
                _keys[key] = (entry.Start, entry.Count + 1);
                return true;
            }

            if (!_keys.ContainsKey(key) && _keys.Count >= _maxKeys)
            {
                foreach (var old in _keys.Where(k => utcNow - k.Value.Start >= _window).Select(k => k.Key).ToList())
                    _keys.Remove(old);
                if (_keys.Count >= _maxKeys)
                    return false;
            }
            _keys[key] = (utcNow, 1);
            return true;
        }
    }
}
