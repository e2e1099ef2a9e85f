// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// A Bundle is a map of keys to values.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.OS
{
    public interface IParcelable : IJavaObject, Java.Interop.IJavaPeerable
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

        public Bundle()
        {
        }

        public Bundle(Bundle b)
        {
            PutAll(b);
        }

        public Bundle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public bool IsEmpty
        {
            get
            {
                lock (_values)
                {
                    return _values.Count == 0;
                }
            }
        }

        public int Size()
        {
            lock (_values)
            {
                return _values.Count;
            }
        }

        public ICollection<string> KeySet()
        {
            lock (_values)
            {
                // A snapshot copy; on Android the key set is live, so removing a key from it
                // changes the bundle.
                return _values.Keys.ToList();
            }
        }

        public bool ContainsKey(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public void Remove(string key)
        {
            lock (_values)
            {
                _values.Remove(key);
            }
        }

        public void Clear()
        {
            lock (_values)
            {
                _values.Clear();
            }
        }

        public void PutAll(Bundle bundle)
        {
            if (bundle == null)
            {
                return;
            }

            foreach (var key in bundle.KeySet())
            {
                PutValue(key, bundle.GetValue(key));
            }
        }

        internal void PutValue(string key, object value)
        {
            lock (_values)
            {
                _values[key] = value;
            }
        }

        internal object GetValue(string key)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? value : null;
            }
        }

        public Java.Lang.Object Get(string key)
        {
            switch (GetValue(key))
            {
                case null: return null;
                case Java.Lang.Object o: return o;
                case string s: return s;
                case int i: return i;
                case long l: return l;
                case bool b: return b;
                case float f: return f;
                case double d: return d;
                // A stored string array or any other type not listed above gives null here, unlike
                // Android, which returns every stored value.
                default: return null;
            }
        }

        public void PutString(string key, string value) => PutValue(key, value);
        public void PutStringArray(string key, string[] value) => PutValue(key, value);
        public void PutInt(string key, int value) => PutValue(key, value);
        public void PutLong(string key, long value) => PutValue(key, value);
        public void PutBoolean(string key, bool value) => PutValue(key, value);
        public void PutFloat(string key, float value) => PutValue(key, value);
        public void PutDouble(string key, double value) => PutValue(key, value);
        public void PutParcelable(string key, IParcelable value) => PutValue(key, value);
        public void PutBundle(string key, Bundle value) => PutValue(key, value);

        public string GetString(string key) => GetValue(key) as string;
        public string GetString(string key, string defaultValue) => GetValue(key) as string ?? defaultValue;
        public string[] GetStringArray(string key) => GetValue(key) as string[];
        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => GetValue(key) is int v ? v : defaultValue;
        public long GetLong(string key) => GetLong(key, 0);
        public long GetLong(string key, long defaultValue) => GetValue(key) is long v ? v : defaultValue;
        public bool GetBoolean(string key) => GetBoolean(key, false);
        public bool GetBoolean(string key, bool defaultValue) => GetValue(key) is bool v ? v : defaultValue;
        public float GetFloat(string key, float defaultValue) => GetValue(key) is float v ? v : defaultValue;
        public double GetDouble(string key, double defaultValue) => GetValue(key) is double v ? v : defaultValue;
        public Java.Lang.Object GetParcelable(string key) => GetValue(key) as Java.Lang.Object;
        public Bundle GetBundle(string key) => GetValue(key) as Bundle;

        public override string ToString()
        {
            lock (_values)
            {
                return "Bundle[{" + string.Join(", ", _values.Select(p => p.Key + "=" + p.Value)) + "}]";
            }
        }
    }
}
