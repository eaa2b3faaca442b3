// Stand-in for the Windows head's Preferences: values kept per shared name in preferences.json under the head's data folder.
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Head
{
    /// <summary>
    /// Unlike MAUI on Windows, values live as invariant-culture strings in preferences.json under
    /// dataFolder, and every change rewrites the whole file through a temporary file.
    /// </summary>
    public sealed class HeadPreferences : IPreferences
    {
        readonly string _file;
        readonly Dictionary<string, Dictionary<string, string>> _data;

        public HeadPreferences(string dataFolder)
        {
            _file = Path.Combine(dataFolder, "preferences.json");
            _data = File.Exists(_file)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(_file))
                : new Dictionary<string, Dictionary<string, string>>();
        }

        public bool ContainsKey(string key, string sharedName)
        {
            lock (_data) return Values(sharedName).ContainsKey(key);
        }

        public void Remove(string key, string sharedName)
        {
            lock (_data) { if (Values(sharedName).Remove(key)) Save(); }
        }

        public void Clear(string sharedName)
        {
            lock (_data) { if (_data.Remove(sharedName ?? "")) Save(); }
        }

        /// <summary>
        /// Unlike MAUI, which refuses unsupported value types with NotSupportedException, this
        /// stores any non-null value as its ToString text.
        /// </summary>
        public void Set<T>(string key, T value, string sharedName)
        {
            lock (_data)
            {
                if (value is null) Values(sharedName).Remove(key);
                else Values(sharedName)[key] = value switch
                {
                    DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
                    DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
                    IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                    _ => value.ToString(),
                };
                Save();
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName)
        {
            string text;
            lock (_data)
                if (!Values(sharedName).TryGetValue(key, out text)) return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (type == typeof(DateTime)) return (T)(object)DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
                if (type == typeof(DateTimeOffset)) return (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
                return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
            {
                return defaultValue;
            }
        }

        Dictionary<string, string> Values(string sharedName)
        {
            if (!_data.TryGetValue(sharedName ?? "", out var values))
                _data[sharedName ?? ""] = values = new Dictionary<string, string>();
            return values;
        }

        void Save()
        {
            File.WriteAllText(_file + ".tmp", JsonSerializer.Serialize(_data, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(_file + ".tmp", _file, true);
        }
    }
}
