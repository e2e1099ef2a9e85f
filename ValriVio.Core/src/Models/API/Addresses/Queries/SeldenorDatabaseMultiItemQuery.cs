/*
 * Defines one sub-query of a combined database request, carrying its action string and sending
 * entries without URL encoding.
 */
using System;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses.Queries
{
	[Preserve(AllMembers = true)]
	public class SeldenorDatabaseMultiItemQuery : SeldenorDatabaseQuery
	{
		public string Action { get; }

		/// <summary>
		/// A null action throws at once, so every item query has an action.
		/// </summary>
		public SeldenorDatabaseMultiItemQuery(string action) : 
			base(UrlEncodeMode.None) => 
            Action = action ?? throw new ArgumentNullException(nameof(action));
	}
}
