/*
 * Maps a project address record's JSON keys onto typed properties. It formats the record into
 * display strings: a full name, a multi-line postal address and a one-line zip-and-place address.
 * It also resolves field titles from the server's field list. Every formatter builds its text with
 * a StringBuilder and adds a separator based on what has been appended so far.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses.Projects
{
	[Preserve(AllMembers = true)]
	public class ProjectAddressModel : AddressProjectIntermediateModel
	{
		#region Private

		[JsonProperty("ADRTYP")]
		public string AddressType { get; set; }

		[JsonProperty("ANREDE")]
		public string Title { get; set; }

		[JsonProperty("VORNAME")]
		public string FirstName { get; set; }

		[JsonProperty("NAME")]
		public string Name { get; set; }

		[JsonProperty("ZNAME")]
		public string ZName { get; set; }

		[JsonProperty("BEZ_PERS")]
		public string RespPerson { get; set; }

		[JsonProperty("POSTFACH")]
		public string PostOfficeBox { get; set; }

		[JsonProperty("STRASSE")]
		public string Street { get; set; }

		[JsonProperty("PLZ")]
		public string ZipCode { get; set; }

		[JsonProperty("ORT")]
		public string Place { get; set; }

		[JsonProperty("GTELEFON")]
		public string PhoneBusiness { get; set; }

		[JsonProperty("NATEL")]
		public string PhoneMobile { get; set; }

		[JsonProperty("FAX")]
		public string PhoneFax { get; set; }

		[JsonProperty("PTELEFON")]
		public string PhonePrivate { get; set; }

		[JsonProperty("EMAIL")]
		public string Email { get; set; }

		#endregion
	}

	[Preserve(AllMembers = true)]
	public static class ProjectAddressModelExtensions
	{
		/// <summary>
		/// Joins FirstName, Name and ZName with single spaces; for example "A", "B", "C" give "A B
		/// C", and all three empty give "".
		/// </summary>
		public static string GetDisplayedName(this ProjectAddressModel self)
		{
			var result = new StringBuilder();

			result.Append(self.FirstName);
			if (result.Length > 0)
			{
				result.Append(' ');
			}

			result.Append(self.Name);
			// This tests the whole builder, not Name alone, so the space is added whenever
			// anything precedes it, even when Name is empty.
			if (result.Length > 0)
			{
				result.Append(' ');
			}

			result.Append(self.ZName);

			return result.ToString();
		}
		
		/// <summary>
		/// Street, post office box, and zip code with place each take a line; for example "S", "B",
		/// "Z", "P" give "S\nB\nZ P".
		/// </summary>
		public static string GetDisplayedAddress(this ProjectAddressModel self)
		{
			var result = new StringBuilder();

			result.Append(self.Street);
			if (result.Length > 0)
			{
				result.Append('\n');
			}

			result.Append(self.PostOfficeBox);
			// The box adds a newline only when it has text and something has been appended, so an
			// empty box adds no blank line.
			if (result.Length > 0 && !string.IsNullOrEmpty(self.PostOfficeBox))
			{
				result.Append('\n');
			}

			result.Append(self.ZipCode);
			if (self.ZipCode?.Length > 0)
			{
				result.Append(' ');
			}

			result.Append(self.Place);

			return result.ToString();
		}

		/// <summary>
		/// Only zip code and place are used; for example "Z" and "P" give "Z P". Because the
		/// builder starts empty, the length check here amounts to testing the zip code.
		/// </summary>
		public static string GetDisplayedShortAddress(this ProjectAddressModel self)
		{
			var result = new StringBuilder();

			result.Append(self.ZipCode);
			if (result.Length > 0)
			{
				result.Append(' ');
			}

			result.Append(self.Place);

			return result.ToString();
		}

		/// <summary>
		/// It uses the same reflection lookup as the person model, so an unknown property name
		/// yields null.
		/// </summary>
		public static string GetProjectAddressDetailsFieldTitle(this string typeProperty, IList<FieldModel> fields)
		{
			return typeof(ProjectAddressModel)
				.GetProperty(typeProperty)
				.GetJsonFieldTitle(fields);
		}
	}
}
