/*
 * Holds navigation parameters as an ordered list of key/value pairs in which keys may repeat, and
 * converts them to and from a query string. The string constructor parses the text segment by
 * segment and adds each decoded pair in order. ToString writes the pairs back out in the same
 * order, escaping them, but every value becomes its ToString text, so a round trip always gives
 * string values. Lookups by key return the first match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Artemis.App.Helpers;

/// <summary>
/// Base collection of shell navigation parameters.
/// It is also serializable to query string and back.
/// </summary>
/// <remarks>
/// Each parameter has a <see cref="string"/> key, which
/// can have multiple values of type <see cref="object"/>.</remarks>
public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
{
    /// <summary>
    /// Creates an empty instance of the <see cref="ParametersBase"/> class.
    /// </summary>
    protected ParametersBase()
    {
    }

    /// <summary>
    /// Creates a new instance of the <see cref="ParametersBase"/> class.
    /// It also add the parameters from its query string representation.
    /// </summary>
    /// <param name="query">The query string from which to initialize the parameters.</param>
    protected ParametersBase(string query)
        : this()
    {
        // Null, empty or whitespace-only input leaves the collection empty.
        if (!string.IsNullOrWhiteSpace(query))
        {
            int end = query.Length;
            // A leading '?' is skipped if present, so "?a=1" and "a=1" parse the same way.
            int qmark = query.Length > 0 && query[0] == '?' ? 1 : 0;
            for (int pp = qmark; pp < end; pp++)
            {
                int keyStart = pp;
                // Only the first '=' in a segment separates key from value, so later '='
                // characters stay in the value.
                int eq = -1;
                while (pp < end)
                {
                    char ch = query[pp];
                    if (ch == '=')
                    {
                        if (eq < 0) eq = pp;
                    }
                    else if (ch == '&')
                    {
                        // pp stops on the '&'; the pp++ of the for loop then steps past it to the
                        // start of the next segment.
                        break;
                    }

                    pp++;
                }

                string key = null;
                string value;
                // Trace of "?a=1&b=x=y&c": "a"→"1", then "b"→"x=y". The segment "c" has no '=', so
                // it is dropped.
                if (eq >= 0)
                {
                    key = query.Substring(keyStart, eq - keyStart);
                    value = query.Substring(eq + 1, pp - eq - 1);
                }
                else
                {
                    value = query.Substring(keyStart, pp - keyStart);
                }

                // Segments without '=', including empty ones from "&&", are dropped. "=v" is kept,
                // with an empty key.
                if (key is not null)
                {
                    // UnescapeDataString decodes %XX escapes only; '+' stays a literal plus sign
                    // and is not turned into a space.
                    Add(Uri.UnescapeDataString(key), Uri.UnescapeDataString(value));
                }
            }
        }
    }

    /// <summary>
    /// Insertion order is kept and duplicates are allowed. The indexer returns the first value
    /// whose key matches ordinally, or null when there is no match.
    /// </summary>
    private readonly List<KeyValuePair<string, object>> _entries = [];

    /// <summary>
    /// Gets the first parameter value with the specified key as <see cref="object"/>.
    /// </summary>
    /// <param name="key">The parameter key.</param>
    /// <returns>The parameter value.</returns>
    public object? this[string key] => _entries.FirstOrDefault(x => string.Compare(x.Key, key, StringComparison.Ordinal) == 0).Value;

    /// <summary>
    /// Gets the number of parameters.
    /// </summary>
    /// <value>The number of parameters.</value>
    public int Count => _entries.Count;

    /// <summary>
    /// Gets all parameters keys.
    /// </summary>
    /// <value>All parameters keys.</value>
    public IEnumerable<string> Keys => _entries.Select(static x => x.Key);

    /// <summary>
    /// Add a parameter to the collection.
    /// </summary>
    /// <param name="key">The parameter key.</param>
    /// <param name="value">The parameter value.</param>
    public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

    /// <summary>
    /// Determines whether the collection contains the parameter key.
    /// </summary>
    /// <param name="key">The parameter key to check.</param>
    /// <returns><c>true</c> if the collection contains any parameter value for the key; <c>false</c> otherwise.</returns>
    public bool ContainsKey(string key) => _entries.ContainsKey(key);

    /// <summary>
    /// Gets the enumerator.
    /// </summary>
    /// <returns>The enumerator.</returns>
    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

    /// <summary>
    /// Gets the first parameter value for the specified key
    /// converted to the specified type.
    /// </summary>
    /// <typeparam name="T">The type of the parameter value.</typeparam>
    /// <param name="key">The parameter key.</param>
    /// <returns>The parameter value, or <c>null</c> if no values for the specified key were found.</returns>
    public T GetValue<T>(string key) => _entries.GetValue<T>(key);

    /// <summary>
    /// Gets all parameter values for the specified key
    /// converted to the specified type.
    /// </summary>
    /// <typeparam name="T">The type of the parameter values.</typeparam>
    /// <param name="key">The parameter key.</param>
    /// <returns>The parameters values.</returns>
    public IEnumerable<T> GetValues<T>(string key) => _entries.GetValues<T>(key);

    /// <summary>
    /// Gets the parameter value for a specified key,
    /// converted to the specified type.
    /// </summary>
    /// <typeparam name="T">The parameter type.</typeparam>
    /// <param name="key">The parameter key.</param>
    /// <param name="value">The parameter value.</param>
    /// <returns><c>true</c> if the collection contains one or more values for the specified key; <c>false</c> otherwise.</returns>
    public bool TryGetValue<T>(string key, out T value) => _entries.TryGetValue(key, out value);

    /// <summary>
    /// The non-generic enumerator required by IEnumerable; it returns the same enumerator as the
    /// generic version.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Returns a query string representation of the parameters.
    /// It can be used to pass it between multiple navigation context
    /// and later to recreate the parameters from the string.
    /// </summary>
    /// <returns>A string representing all parameters as a query string.</returns>
    public override string ToString()
    {
        StringBuilder sb = new();
        // An empty collection gives an empty string with no '?'.
        if (_entries.Count > 0)
        {
            sb.Append('?');
            bool first = true;
            foreach (KeyValuePair<string, object> item in _entries)
            {
                if (!first)
                {
                    sb.Append('&');
                }
                else
                {
                    first = false;
                }
                sb.Append(Uri.EscapeDataString(item.Key));
                sb.Append('=');
                // A null value is written as an empty value, so "k=" is produced and parses back
                // to the empty string.
                sb.Append(Uri.EscapeDataString(item.Value?.ToString() ?? ""));
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Load parameters from other parameters. It does not
    /// override the existing ones and reuses the existing collection instance.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FromParameters(IEnumerable<KeyValuePair<string, object>> parameters) =>
        _entries.AddRange(parameters);
}
