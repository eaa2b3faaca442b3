/*
 * Treats any sequence of string-keyed pairs as a parameter list whose keys may repeat.
 * Single-value lookups stop at the first matching entry, GetValues yields every match in order,
 * and all of them convert values through one shared step.
 */
namespace Artemis.App.Helpers;

/// <summary>
/// Lookups by key over parameter entries; keys compare ordinally and values are converted to the
/// asked type.
/// </summary>
internal static class ParametersExtensions
{
    public static bool ContainsKey(this IEnumerable<KeyValuePair<string, object>> entries, string key)
        => entries.Any(e => string.Equals(e.Key, key, StringComparison.Ordinal));

    /// <summary>
    /// A missing key and a stored null both give default(T), so the result cannot tell the two
    /// apart.
    /// </summary>
    public static T GetValue<T>(this IEnumerable<KeyValuePair<string, object>> entries, string key)
        => entries.TryGetValue(key, out T value) ? value : default;

    public static IEnumerable<T> GetValues<T>(this IEnumerable<KeyValuePair<string, object>> entries, string key)
        => entries.Where(e => string.Equals(e.Key, key, StringComparison.Ordinal)).Select(e => Convert<T>(e.Value));

    public static bool TryGetValue<T>(this IEnumerable<KeyValuePair<string, object>> entries, string key, out T value)
    {
        foreach (var entry in entries)
        {
            if (string.Equals(entry.Key, key, StringComparison.Ordinal))
            {
                value = Convert<T>(entry.Value);
                return true;
            }
        }

        value = default;
        return false;
    }

    /// <summary>
    /// Checked in order: a value already of type T is returned as is, null gives default, enums
    /// parse by name ignoring case, and anything else goes through ChangeType with invariant
    /// culture. Example: T = double? with "1.5" unwraps to double and gives 1.5 on any device
    /// culture. Text that does not parse throws.
    /// </summary>
    private static T Convert<T>(object value)
    {
        if (value is T typed)
            return typed;
        if (value is null)
            return default;

        // Values from a query string arrive as text.
        var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (target.IsEnum)
            return (T)Enum.Parse(target, value.ToString(), ignoreCase: true);
        return (T)System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
    }
}
