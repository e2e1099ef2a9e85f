/*
 * Builds display text from address details and looks up UI field titles for their properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MvvmCross;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public static class AddressDetailsModelExtensions
    {
		public static string GetDisplayedAddress(this AddressDetailsModel self)
		{
			// A newline follows the street only once something has been written, and one follows
			// the box only when the box itself is non-empty; e.g. Street "Main 1", no box, ZipCode
			// "8000" and Place "Town" give "Main 1\n8000 Town".
			var builder = new StringBuilder();
			builder.Append(self.Street);
			if (builder.Length > 0)
				builder.Append('\n');
			builder.Append(self.PostOfficeBox);
			if (builder.Length > 0 && !string.IsNullOrEmpty(self.PostOfficeBox))
				builder.Append('\n');
			builder.Append(self.ZipCode);
			if (self.ZipCode?.Length > 0)
				builder.Append(' ');
			builder.Append(self.Place);
			return builder.ToString();
		}

		/// <summary>
		/// typeProperty must be the C# property name such as "Street", not the JSON key "STRASSE",
		/// because Type.GetProperty matches declared member names.
		/// </summary>
		public static string GetAddressDetailFieldTitle(this string typeProperty, IList<FieldModel> fields)
			=> typeof(AddressDetailsModel).GetProperty(typeProperty).GetJsonFieldTitle(fields);

	}
}
