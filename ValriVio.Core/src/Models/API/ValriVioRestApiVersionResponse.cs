/*
 * Reads the REST API version reply and turns its version text into a parsed version.
 */
using System;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API
{
	[Preserve(AllMembers = true)]
	public class ValriVioRestApiVersionResponse
	{
		[JsonProperty("Build")]
		public string Build { get; set; }
		[JsonProperty("Version")]
		public string VersionString { get; set; }

		[JsonIgnore]
		public bool IsDevelopVersion => VersionString == "Develop-Version";

		[JsonIgnore]
		public Version Version
		{
			get
			{
				// TryParse yields null for "Develop-Version" or for missing text; "1.2.3" gives
				// Version 1.2.3.
				var success = System.Version.TryParse(VersionString, out var result);
				return success ? result : null;
			}
		}
	}
}
