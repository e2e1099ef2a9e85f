/*
 * Extends the two address row models with title, street, zip code and place, so that they also
 * satisfy IAddressPersonModel. The inherited base decides the rest. AddressBezugspersonModel
 * builds on QAddressAqbezModel, so its ZName is always null and GetName never shows one.
 * AddressHauptkontaktModel builds on QAddressDbfModel, so it keeps ZNAME and that table's type.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class AddressBezugspersonModel : QAddressAqbezModel, IAddressPersonModel
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string ANREDE { get; set; }
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string STRASSE { get; set; }
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string PLZ { get; set; }
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string ORT { get; set; }

		/// <summary>
		/// Title comes first in the text that GetName joins.
		/// </summary>
		public string Title => ANREDE;
		public string Street => STRASSE;
		public string ZipCode => PLZ;
		public string Place => ORT;
	}

	[Preserve(AllMembers = true)]
	public class AddressHauptkontaktModel : QAddressDbfModel, IAddressPersonModel
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string ANREDE { get; set; }
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string STRASSE { get; set; }
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string PLZ { get; set; }
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string ORT { get; set; }
		public string Title => ANREDE;
		public string Street => STRASSE;
		public string ZipCode => PLZ;
		public string Place => ORT;
	}
}
