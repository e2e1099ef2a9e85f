// Stand-in for Xamarin.Essentials.Implementation.PreferencesImplementation, written from the app's calls.
// Each store is a JSON file in <LocalApplicationData>/shared_prefs, which the device stand-in points at
// the device's data folder; it is read on first use and written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    /// <summary>
    /// Keeps each named store in memory as a dictionary of JSON values. A store is loaded from its
    /// JSON file the first time any call touches it, and the whole file is rewritten after every
    /// Set and after each Remove that finds its key. Every public call runs under one lock. A store
    /// is never reloaded once read, so later edits to its file from outside this instance go
    /// unseen.
    /// </summary>
    public class PreferencesImplementation : IPreferences
    {
        const string DefaultSharedName = "default";

        readonly object _lock = new object();
        readonly Dictionary<string, Dictionary<string, JsonElement>> _stores = new Dictionary<string, Dictionary<string, JsonElement>>(StringComparer.Ordinal);
        // The file each store was read from, so later writes go back to it.
        readonly Dictionary<string, string> _paths = new Dictionary<string, string>(StringComparer.Ordinal);

        public bool ContainsKey(string key)
        {
            lock (_lock)
            {
                return Store(null).ContainsKey(key);
            }
        }

        public void Remove(string key)
        {
            lock (_lock)
            {
                if (Store(null).Remove(key))
                {
                    Save(null);
                }
            }
        }

        public string Get(string key, string defaultValue) => Read(key, defaultValue, null);
        public bool Get(string key, bool defaultValue) => Read(key, defaultValue, null);
        public int Get(string key, int defaultValue) => Read(key, defaultValue, null);
        public long Get(string key, long defaultValue) => Read(key, defaultValue, null);
        public string Get(string key, string defaultValue, string sharedName) => Read(key, defaultValue, sharedName);

        public void Set(string key, string value) => Write(key, value, null);
        public void Set(string key, bool value) => Write(key, value, null);
        public void Set(string key, int value) => Write(key, value, null);
        public void Set(string key, long value) => Write(key, value, null);
        public void Set(string key, string value, string sharedName) => Write(key, value, sharedName);

        T Read<T>(string key, T defaultValue, string sharedName)
        {
            lock (_lock)
            {
                if (!Store(sharedName).TryGetValue(key, out var element) || element.ValueKind == JsonValueKind.Null)
                {
                    return defaultValue;
                }

                try
                {
                    return element.Deserialize<T>();
                }
                catch (JsonException)
                {
                    // Stored under another type.
                    return defaultValue;
                }
            }
        }

        void Write<T>(string key, T value, string sharedName)
        {
            lock (_lock)
            {
                var store = Store(sharedName);
                // A null string removes the key.
                if (value == null)
                {
                    if (!store.Remove(key))
                    {
                        return;
                    }
                }
                else
                {
                    store[key] = JsonSerializer.SerializeToElement(value);
                }

                Save(sharedName);
            }
        }

        static string Name(string sharedName) => string.IsNullOrWhiteSpace(sharedName) ? DefaultSharedName : sharedName;

        static string FilePath(string sharedName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "shared_prefs");
            return Path.Combine(folder, Name(sharedName) + ".json");
        }

        // Callers hold _lock.
        Dictionary<string, JsonElement> Store(string sharedName)
        {
            var name = Name(sharedName);
            if (!_stores.TryGetValue(name, out var store))
            {
                var path = FilePath(sharedName);
                store = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new Dictionary<string, JsonElement>()
                    : new Dictionary<string, JsonElement>();
                store = new Dictionary<string, JsonElement>(store, StringComparer.Ordinal);
                _stores[name] = store;
                _paths[name] = path;
            }

            return store;
        }

        // Callers hold _lock. Written to a temporary file first, so a crash never leaves half a file.
        void Save(string sharedName)
        {
            var path = _paths[Name(sharedName)];
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(_stores[Name(sharedName)], new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, path, true);
        }
    }
}
