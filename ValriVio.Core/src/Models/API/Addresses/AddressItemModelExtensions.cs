/*
 * Compares, filters, labels and groups address list items through IAddressItemModel, so every
 * table-specific model shares the same logic.
 */
using System;
using System.Linq;
using System.Text;
using ValriVio.Core.Helpers;
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public static class AddressItemModelExtensions
    {
		public static bool IsAddressEqual(this IAddressItemModel self, IAddressItemModel that)
		{
			// Two items match only when both TableType and RecordId are equal; a null on either
			// side, even on both, gives false.
			if (self == null || that == null)
				return false;
			return self.TableType == that.TableType && self.RecordId == that.RecordId;
		}

		/// <summary>
		/// Active means not flagged inactive and having at least one non-empty name part.
		/// </summary>
		public static bool IsActive(this IAddressItemModel self)
			=> !self.Inactive && (!string.IsNullOrEmpty(self.Name) || !string.IsNullOrEmpty(self.FirstName) || !string.IsNullOrEmpty(self.ZName));

		public static string GetDisplayedName(this IAddressItemModel self)
		{
			var builder = new StringBuilder();
			// Each part loses only leading whitespace, and a space follows a part only once text
			// has been written; e.g. Name " Muster", FirstName "Anna" and ZName "AG" give "Muster
			// Anna AG".
			if (self.Name != null)
			{
				builder.Append(self.Name.TrimStart());
				if (builder.Length > 0)
					builder.Append(' ');
			}
			if (self.FirstName != null)
			{
				builder.Append(self.FirstName.TrimStart());
				if (builder.Length > 0)
					builder.Append(' ');
			}
			if (self.ZName != null)
				builder.Append(self.ZName.TrimStart());
			return builder.ToString();
		}

		/// <summary>
		/// Takes the group from the first of Name, FirstName and ZName that yields one, in that
		/// order, and falls back to '#'.
		/// </summary>
		public static char GetCharacterGroup(this IAddressItemModel self) =>
			self.Name.GetCharacterGroup()
		 ?? self.FirstName.GetCharacterGroup()
		 ?? self.ZName.GetCharacterGroup()
		 ?? '#';
	}
}
