// Stand-in for Plugin.Settings' implementation: key/values in <DataFolder>/Settings.json, read on
// first use (and again when the folder changes), written whole after each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    class SettingsImplementation : ISettings
    {
        const string FileName = "Settings.json";

        readonly object _lock = new object();
        Dictionary<string, JsonElement> _values;
        string _path;

        public string GetValueOrDefault(string key, string defaultValue) =>
            Get(key, defaultValue, e => e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText());

        public bool GetValueOrDefault(string key, bool defaultValue) =>
            Get(key, defaultValue, e => e.ValueKind == JsonValueKind.String ? bool.Parse(e.GetString()) : e.GetBoolean());

        public int GetValueOrDefault(string key, int defaultValue) =>
            Get(key, defaultValue, e => e.ValueKind == JsonValueKind.String ? int.Parse(e.GetString()) : e.GetInt32());

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);

        public bool AddOrUpdateValue(string key, bool value) => Set(key, value);

        public bool AddOrUpdateValue(string key, int value) => Set(key, value);

        T Get<T>(string key, T defaultValue, Func<JsonElement, T> read)
        {
            lock (_lock)
            {
                if (!Load().TryGetValue(key, out var element))
                    return defaultValue;
                try
                {
                    return read(element);
                }
                catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is OverflowException)
                {
                    // A value stored with another type reads as the default, as a missing one does.
                    return defaultValue;
                }
            }
        }

        bool Set(string key, object value)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            lock (_lock)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = JsonSerializer.SerializeToElement(value);
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                // Where the library keeps values in the platform's own preferences store, this
                // stub writes the whole JSON to a .tmp file beside Settings.json and then moves it
                // over the old file.
                var temp = _path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temp, _path, true);
                return true;
            }
        }

        Dictionary<string, JsonElement> Load()
        {
            var path = Path.Combine(CrossSettings.DataFolder, FileName);
            if (_values == null || path != _path)
            {
                _path = path;
                _values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new Dictionary<string, JsonElement>()
                    : new Dictionary<string, JsonElement>();
            }
            return _values;
        }
    }
}
