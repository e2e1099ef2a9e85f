/*
 * Adds a typed "data" list to the backend response, which keeps its error handling.
 */
using System.Collections.Generic;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class SeldenorBackendGenericResponseModel<TData> : SeldenorBackendResponseModel
		where TData : class
	{
		[JsonProperty("data")]
		public IList<TData> Data { get; set; }
	}
}
