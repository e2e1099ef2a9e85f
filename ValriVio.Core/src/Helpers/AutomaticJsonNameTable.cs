/*
 * Extends Newtonsoft's DefaultJsonNameTable so that names it misses are added, up to a fixed cap,
 * and later lookups reuse the same string.
 */
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public class AutomaticJsonNameTable : DefaultJsonNameTable
	{
		private readonly int _maxToAutoAdd;

		public AutomaticJsonNameTable(int maxToAdd) => _maxToAutoAdd = maxToAdd;

		public override string Get(char[] key, int start, int length)
		{
			var result = base.Get(key, start, length);

			// Once nAutoAdded reaches the cap, a missed name returns null, as the base table does.
			if (result == null && nAutoAdded < _maxToAutoAdd)
			{
				result = new string(key, start, length);
				base.Add(result);
				this.nAutoAdded++;
			}

			return result;
		}

		int nAutoAdded;
	}
}
