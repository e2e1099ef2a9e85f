/*
 * Reads the address note reply: the generic backend response, typed with the address number and
 * record id as its payload, plus a list of memo entries that each pair memo text with their own
 * record id.
 */
using System.Collections.Generic;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
    public class AddressNoteResponseModel : SeldenorBackendGenericResponseModel<AddressNoteFlagModel>
    {
		/// <summary>
		/// Stays null when the reply has no memo key.
		/// </summary>
		[JsonProperty("memo")]
		public IList<AddressNoteModel> Memo { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class AddressNoteFlagModel
    {
		[JsonProperty("ADRNR")]
        public long AddressNr { get; set; }
		[JsonProperty("RECID")]
        public long RecordId { get; set; }
    }

	[Preserve(AllMembers = true)]
	public class AddressNoteModel
    {
		[JsonProperty("MEMO1")]
        public string Memo { get; set; }
		[JsonProperty("RECID")]
		public long RecordId { get; set; }
	}
}
