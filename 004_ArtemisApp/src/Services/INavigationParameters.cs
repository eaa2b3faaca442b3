namespace Artemis.App.Services;

/// <summary>
/// Parameters passed with a navigation.
/// </summary>
public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
{
    int Count { get; }
    bool ContainsKey(string key);
    T GetValue<T>(string key);
    bool TryGetValue<T>(string key, out T value);
}
