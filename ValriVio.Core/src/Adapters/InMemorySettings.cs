/*
 * Keeps preferences in a concurrent dictionary for as long as the process runs. Every typed Get
 * and Set goes through Read and Write. The shared-name overloads first turn the key into
 * "name/key", so they share one store with the plain overloads.
 */
using System.Collections.Concurrent;
using Xamarin.Essentials.Interfaces;
using MvvmCross;

namespace ValriVio.Core.Adapters
{
	/// <summary>
	/// Dictionary-backed preferences; everything set here is gone when the process ends.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class InMemorySettings : IInMemorySettings
	{
		private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

		private static string KeyOf(string key, string sharedName)
			=> string.IsNullOrEmpty(sharedName) ? key : sharedName + "/" + key;

		/// <summary>
		/// A value of another type counts as missing: after Set("n", 5), Get("n", 0L) returns 0L,
		/// since a boxed int is not a long.
		/// </summary>
		private T Read<T>(string key, T defaultValue)
			=> _values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;

		private void Write(string key, object value)
		{
			// Storing null removes the key, so a later Get returns the caller's default.
			if (value == null)
				_values.TryRemove(key, out _);
			else
				_values[key] = value;
		}

		public bool ContainsKey(string key) => _values.ContainsKey(key);

		public void Remove(string key) => _values.TryRemove(key, out _);

		public string Get(string key, string defaultValue) => Read(key, defaultValue);
		public bool Get(string key, bool defaultValue) => Read(key, defaultValue);
		public int Get(string key, int defaultValue) => Read(key, defaultValue);
		public long Get(string key, long defaultValue) => Read(key, defaultValue);

		public void Set(string key, string value) => Write(key, value);
		public void Set(string key, bool value) => Write(key, value);
		public void Set(string key, int value) => Write(key, value);
		public void Set(string key, long value) => Write(key, value);

		public string Get(string key, string defaultValue, string sharedName) => Read(KeyOf(key, sharedName), defaultValue);
		public void Set(string key, string value, string sharedName) => Write(KeyOf(key, sharedName), value);
	}
}
