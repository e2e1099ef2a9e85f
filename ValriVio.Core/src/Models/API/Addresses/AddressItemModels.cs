/*
 * Adapts rows from three address tables to IAddressItemModel. The upper-case properties receive
 * the raw values and are hidden from code completion, while the interface properties re-expose
 * them under common names. Each class pins its own TableType, which IsAddressEqual pairs with
 * RecordId to tell records apart. Where a table lacks a column, the interface property answers
 * with a constant: a missing ZName gives null and a missing address number gives 0.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class QAddressDbfModel : IAddressItemModel
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string VORNAME { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string NAME { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string ZNAME { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool INAKTIV { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public long RECID { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public long ADRNR { get; set; }


		public string FirstName => VORNAME;
		public string Name => NAME;
		public string ZName => ZNAME;
		public bool Inactive => INAKTIV;
		public long RecordId => RECID;
		public long AddressNr => ADRNR;
		/// <summary>
		/// Fixed per class, so two items with the same RecordId from different classes never
		/// compare equal.
		/// </summary>
		public AddressItemTable TableType => AddressItemTable.QAdressDbf;
	}

	[Preserve(AllMembers = true)]
	public class QAddressAqbezModel : IAddressItemModel
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string VORNAME { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string NAME { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool INAKTIV { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public long RECID { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public long ADRNR { get; set; }


		public string FirstName => VORNAME;
		public string Name => NAME;
		/// <summary>
		/// This table has no ZName column, so GetDisplayedName skips this part.
		/// </summary>
		public string ZName => null;
		public bool Inactive => INAKTIV;
		public long RecordId => RECID;
		public long AddressNr => ADRNR;
		public AddressItemTable TableType => AddressItemTable.QAdressAqbez;
	}

	[Preserve(AllMembers = true)]
	public class DomPersDbfModel : IAddressItemModel
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string PERS_VNAME { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string PERS_NAME { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool INAKTIV { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public long RECID { get; set; }

		public string FirstName => PERS_VNAME;
		public string Name => PERS_NAME;
		public string ZName => null;
		public bool Inactive => INAKTIV;
		public long RecordId => RECID;
		/// <summary>
		/// This table carries no address number, so every row reports 0.
		/// </summary>
		public long AddressNr => 0;
		public AddressItemTable TableType => AddressItemTable.DomPersDb;
	}
}
