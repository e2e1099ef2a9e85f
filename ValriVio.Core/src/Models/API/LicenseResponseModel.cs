/*
 * Reads the license reply: a flag to ignore per-app licenses, and a list of app ids that each
 * carry an expiry date.
 */
using System;
using System.Collections.Generic;
using ValriVio.Core.Helpers;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API
{
	[Preserve(AllMembers = true)]
	public class LicenseResponseModel
	{
		[Preserve(AllMembers = true)]
		public class AppIdModel
		{
			[JsonProperty("appID")]
			public string AppId { get; set; }
			/// <summary>
			/// The converter receives "dd.MM.yyyy", so the date arrives as a two-digit day, a
			/// two-digit month and a four-digit year separated by dots.
			/// </summary>
			[JsonProperty("expiredDate")]
			[JsonConverter(typeof(DateFormatConverter), "dd.MM.yyyy")]
			public DateTime ExpiredDate { get; set; }
		}

		[Preserve(AllMembers = true)]
		public class DataModel
		{
			[JsonProperty("ignoreAppLicenses")]
			public bool IgnoreAppLicenses { get; set; }
			[JsonProperty("appIDs")]
			public List<AppIdModel> AppIds { get; set; }
		}

		[JsonProperty("data")]
		public DataModel Data { get; set; }
	}
}
