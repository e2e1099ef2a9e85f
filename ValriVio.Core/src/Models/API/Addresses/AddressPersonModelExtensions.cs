/*
 * Checks and formats people attached to an address through IAddressPersonModel, joining only
 * non-empty parts so that no stray separators appear.
 */
using System.Linq;
using System.Text;
using ValriVio.Core.Helpers;
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public static class AddressPersonModelExtensions
    {
		/// <summary>
		/// Requires a first name or a last name; title, ZName and address do not count.
		/// </summary>
		public static bool IsValid(this IAddressPersonModel self)
			=> !string.IsNullOrEmpty(self.FirstName) || !string.IsNullOrEmpty(self.Name);

		/// <summary>
		/// Only non-empty parts are joined, with single spaces; e.g. Title "Herr", FirstName "Max",
		/// Name "Muster" and ZName null give "Herr Max Muster".
		/// </summary>
		public static string GetName(this IAddressPersonModel self)
			=> string.Join(" ", new[] { self.Title, self.FirstName, self.Name, self.ZName }.Where(next => !string.IsNullOrEmpty(next)));

		/// <summary>
		/// Writes the street, then ", " before the zip code and a space before the place, each
		/// separator only after earlier text; e.g. no street, ZipCode "8000" and Place "Town" give
		/// "8000 Town".
		/// </summary>
		public static string GetAddress(this IAddressPersonModel self)
		{
			StringBuilder builder = new StringBuilder();
			if (!string.IsNullOrEmpty(self.Street))
				builder.Append(self.Street);
			if (!string.IsNullOrEmpty(self.ZipCode))
			{
				if (builder.Length > 0)
					builder.Append(", ");
				builder.Append(self.ZipCode);
			}
			if (!string.IsNullOrEmpty(self.Place))
			{
				if (builder.Length > 0)
					builder.Append(" ");
				builder.Append(self.Place);
			}

			return builder.ToString();
		}
	}
}
