/*
 * Holds one address record's contact and postal fields, filled by Newtonsoft.Json from the
 * upper-case key named on each property; the Preserve attribute keeps every member so a linker
 * does not strip setters that are reached only through reflection.
 */
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class AddressDetailsModel
	{
		[JsonProperty("GTELEFON")]
		public string PhoneBusiness { get; set; }

		[JsonProperty("NATEL")]
		public string PhoneMobile { get; set; }

		[JsonProperty("PTELEFON")]
		public string PhonePrivate { get; set; }

		[JsonProperty("FAX")]
		public string PhoneFax { get; set; }

		[JsonProperty("EMAIL")]
		public string Email { get; set; }

		[JsonProperty("WWW")]
		public string Website { get; set; }

		[JsonProperty("STRASSE")]
		public string Street { get; set; }

		[JsonProperty("POSTFACH")]
		public string PostOfficeBox { get; set; }

		[JsonProperty("PLZ")]
		public string ZipCode { get; set; }

		[JsonProperty("ORT")]
		public string Place { get; set; }

		/// <summary>
		/// Stays 0 when the reply has no RECID key.
		/// </summary>
		[JsonProperty("RECID")]
		public long RecordId { get; set; }
	}
}
