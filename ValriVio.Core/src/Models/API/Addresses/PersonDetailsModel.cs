/*
 * Maps a person's contact, address, occupation and birthday fields from backend JSON keys onto
 * typed properties. The extension class builds a multi-line display address from these fields. It
 * also resolves a property's server-supplied field title through its JSON key.
 */
using System;
using MvvmCross;
using Newtonsoft.Json;
using ValriVio.Core.Helpers;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class PersonDetailsModel
	{
		[JsonProperty("PERS_TEL")]
		public string Phone { get; set; }

		[JsonProperty("PERS_TEL_P")]
		public string PhonePrivate { get; set; }

		[JsonProperty("PERS_MOB")]
		public string PhoneMobile { get; set; }

		[JsonProperty("PERS_MOB_P")]
		public string PhoneMobilePrivate { get; set; }

		[JsonProperty("EMAIL")]
		public string Email { get; set; }

		[JsonProperty("EMAIL_P")]
		public string EmailPrivate { get; set; }

		[JsonProperty("PERS_STR")]
		public string Street { get; set; }

		[JsonProperty("PERS_PLZ")]
		public string ZipCode { get; set; }

		[JsonProperty("PERS_ORT")]
		public string Place { get; set; }

        [JsonProperty("PERS_BERUF")]
        public string Occupation { get; set; }

        /// <summary>
        /// The converter reads and writes the date only in year-month-day form, and the nullable
        /// type allows a missing birthday.
        /// </summary>
        [JsonProperty("PERS_GEB")]
		[JsonConverter(typeof(DateFormatConverter), "yyyy-MM-dd")]
		public DateTime? Birthday { get; set; }

		[JsonProperty("RECID")]
		public long RecordId { get; set; }
	}

	[Preserve(AllMembers = true)]
	public static class PersonDetailsModelExtensions
	{
		/// <summary>
		/// Street goes on the first line, and zip code and place go on the next, joined by a space;
		/// for example Street "S", ZipCode "Z", Place "P" give "S\nZ P".
		/// </summary>
		public static string GetDisplayedAddress(this PersonDetailsModel self)
		{
			var result = new StringBuilder();

			result.Append(self.Street);
			// The check runs after Street is appended, so the newline is added only when Street
			// put text in; if Street is null or empty, the result starts with the zip code.
			if (result.Length > 0)
			{
				result.Append('\n');
			}

			result.Append(self.ZipCode);
			// A null zip code yields null here, so the comparison is false and no space is added
			// before Place.
			if (self.ZipCode?.Length > 0)
			{
				result.Append(' ');
			}

			result.Append(self.Place);

			return result.ToString();
		}

		/// <summary>
		/// The property is looked up by its C# name, such as "Phone", not by its JSON key. An
		/// unknown name gives a null property, which GetJsonFieldTitle turns into a null title.
		/// </summary>
		public static string GetPersonDetailFieldTitle(this string typeProperty, IList<FieldModel> fields)
		{
			return typeof(PersonDetailsModel)
				.GetProperty(typeProperty)
				.GetJsonFieldTitle(fields);
		}
	}
}
