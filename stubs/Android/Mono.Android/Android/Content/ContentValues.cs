// Part of the Android host stand-in (Mono.Android), written from the app's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    public sealed class ContentValues : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

        public ContentValues()
        {
        }

        public void Put(string key, string value) => _values[key] = value;
        public void Put(string key, long value) => _values[key] = value;
        public void Put(string key, int value) => _values[key] = value;
        public void Put(string key, bool value) => _values[key] = value;
        public void Put(string key, double value) => _values[key] = value;
        public void Put(string key, byte[] value) => _values[key] = value;
        public void PutNull(string key) => _values[key] = null;

        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public void Remove(string key) => _values.Remove(key);
        public int Size() => _values.Count;
        public ICollection<string> KeySet() => _values.Keys.ToList();

        /// <summary>
        /// A bool comes back as "True" or "False" here, while Android's getAsString gives "true" or
        /// "false".
        /// </summary>
        public string GetAsString(string key) => _values.TryGetValue(key, out var value) ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;

        /// <summary>
        /// A double such as 3.5 gives null here because "3.5" does not parse as a long, while
        /// Android truncates any Number to 3.
        /// </summary>
        public Java.Lang.Long GetAsLong(string key) =>
            _values.TryGetValue(key, out var value) && value != null && !(value is byte[]) && long.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), out var l) ? new Java.Lang.Long(l) : null;

        public Java.Lang.Integer GetAsInteger(string key)
        {
            var l = GetAsLong(key);
            return l == null ? null : new Java.Lang.Integer(l.IntValue());
        }

        internal object GetValue(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public override string ToString() => string.Join(" ", _values.Select(p => p.Key + "=" + p.Value));
    }
}
