/*
 * Builds a combined database request that holds several item queries keyed by each one's content
 * hash. The hash ties each one to its answer in the combined response.
 */
using System;
using MvvmCross;
using System.Collections.Generic;

namespace ValriVio.Core.Models.API.Addresses.Queries
{
	[Preserve(AllMembers = true)]
	public class SeldenorDatabaseMultiQuery : SeldenorDatabaseQuery
	{
		public IReadOnlyDictionary<Guid, SeldenorDatabaseMultiItemQuery> Queries => _queries;

		private readonly Dictionary<Guid, SeldenorDatabaseMultiItemQuery> _queries =
			new Dictionary<Guid, SeldenorDatabaseMultiItemQuery>();

		public SeldenorDatabaseMultiQuery() : base(UrlEncodeMode.UrlEncoded)
		{
			// Both constructors seed the same two entries, so the combined query's own id always
			// includes them.
			this.Init();
		}

		public SeldenorDatabaseMultiQuery(UrlEncodeMode encodeMode) : base(encodeMode)
		{
			this.Init();
		}

		private void Init()
		{
			// nameof yields the literal "Action", so the entry key is "Action" with the value
			// "/TaskAdd".
			this.Add(nameof(Action), "/TaskAdd");
			this.Add("Tasks", string.Empty);
		}

		public SeldenorDatabaseMultiQuery AddTask(SeldenorDatabaseMultiItemQuery query)
		{
			// The key is the hash at this moment; entries added to the query later change its
			// UniqueId but not this key. Its Action property is not a dictionary entry, so it does
			// not enter the hash. Two queries with equal entries share one slot, and the later one
			// replaces the earlier.
			_queries[query.UniqueId] = query;
			return this;
		}
	}
}
