// Stand-in for MAUI Preferences (Android's shared preferences): values of the supported types per
// shared name, kept in memory and written through to one JSON file with their types, so a device
// folder keeps its settings from one run to the next.
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Streamline.Device;

public sealed class PreferencesStandIn : IPreferences
{
    private readonly string _file;
    private readonly Dictionary<string, Dictionary<string, StoredValue>> _stores;

    public PreferencesStandIn(string file)
    {
        _file = file;
        _stores = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, StoredValue>>>(File.ReadAllText(file))
            : new Dictionary<string, Dictionary<string, StoredValue>>();
    }

    public bool ContainsKey(string key, string sharedName = null)
    {
        lock (_stores)
            return Store(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string sharedName = null)
    {
        lock (_stores)
        {
            Store(sharedName).Remove(key);
            Save();
        }
    }

    public void Clear(string sharedName = null)
    {
        lock (_stores)
        {
            Store(sharedName).Clear();
            Save();
        }
    }

    /// <summary>
    /// A null value removes the key, as MAUI does.
    /// </summary>
    public void Set<T>(string key, T value, string sharedName = null)
    {
        if (value == null)
        {
            Remove(key, sharedName);
            return;
        }

        lock (_stores)
        {
            Store(sharedName)[key] = StoredValue.From(value);
            Save();
        }
    }

    /// <summary>
    /// A value stored with another type than asked for throws, as on Android.
    /// </summary>
    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        lock (_stores)
        {
            if (!Store(sharedName).TryGetValue(key, out var stored))
                return defaultValue;
            var value = stored.ToValue();
            return value is T typed
                ? typed
                : throw new InvalidCastException($"Preference '{key}' holds a {stored.Type}, not a {typeof(T).Name}.");
        }
    }

    private Dictionary<string, StoredValue> Store(string sharedName)
    {
        sharedName ??= string.Empty;
        if (!_stores.TryGetValue(sharedName, out var store))
            _stores[sharedName] = store = new Dictionary<string, StoredValue>();
        return store;
    }

    /// <summary>
    /// Writes the file whole and then puts it in place, as the phone commits its preferences: the
    /// app starting again on the device folder never reads half a file.
    /// </summary>
    private void Save()
    {
        var written = $"{_file}.{Guid.NewGuid():N}";
        File.WriteAllText(written, JsonSerializer.Serialize(_stores));
        File.Move(written, _file, true);
    }

    public sealed record StoredValue(string Type, string Value)
    {
        public static StoredValue From(object value) => value switch
        {
            string s => new("String", s),
            bool b => new("Boolean", b ? "true" : "false"),
            int i => new("Int32", i.ToString(CultureInfo.InvariantCulture)),
            long l => new("Int64", l.ToString(CultureInfo.InvariantCulture)),
            float f => new("Single", f.ToString(CultureInfo.InvariantCulture)),
            double d => new("Double", d.ToString(CultureInfo.InvariantCulture)),
            DateTime t => new("DateTime", t.ToBinary().ToString(CultureInfo.InvariantCulture)),
            DateTimeOffset o => new("DateTimeOffset", o.ToString("O", CultureInfo.InvariantCulture)),
            _ => throw new NotSupportedException($"Preferences can't store a {value.GetType().Name}."),
        };

        public object ToValue() => Type switch
        {
            "String" => Value,
            "Boolean" => Value == "true",
            "Int32" => int.Parse(Value, CultureInfo.InvariantCulture),
            "Int64" => long.Parse(Value, CultureInfo.InvariantCulture),
            "Single" => float.Parse(Value, CultureInfo.InvariantCulture),
            "Double" => double.Parse(Value, CultureInfo.InvariantCulture),
            "DateTime" => DateTime.FromBinary(long.Parse(Value, CultureInfo.InvariantCulture)),
            _ => DateTimeOffset.Parse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
        };
    }
}
