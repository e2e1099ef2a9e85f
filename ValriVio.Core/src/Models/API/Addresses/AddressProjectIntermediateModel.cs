/*
 * Maps one JSON record pairing an address number with a project key, along with that record's own
 * id.
 */
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class AddressProjectIntermediateModel
	{
		[JsonProperty("ADRNR")]
		public long AddressNr { get; set; }
		[JsonProperty("PRJKEY")]
		public string ProjectKey { get; set; }
		[JsonProperty("RECID")]
		public long RecordId { get; set; }
	}
}
