/*
 * Reads the login reply: a success flag, a result text and a data block. The data block carries
 * the user's address number and names, a list of GUIDs, a web service URI, a second username and
 * password pair, and a list of domains that each have a name.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API
{
	[Preserve(AllMembers = true)]
	public class LoginResponseModel
	{
		[Preserve(AllMembers = true)]
		public class DataModel
		{
			[JsonProperty("adrNr")]
			public int AdrNr { get; set; }
			/// <summary>
			/// A JSON array of GUID strings, each parsed into a Guid.
			/// </summary>
			[JsonProperty("guid")]
			public Guid[] Guid { get; set; }
			[JsonProperty("dblibWebSrvcURI")]
			public string DblibWebSrvcURI { get; set; }
			[JsonProperty("username")]
			public string Username { get; set; }
			[JsonProperty("name")]
			public string Name { get; set; }
			[JsonProperty("prename")]
			public string Prename { get; set; }
			[JsonProperty("seldenorUserUsername")]
			public string SeldenorUserUsername { get; set; }
			[JsonProperty("seldenorUserPassword")]
			public string SeldenorUserPassword { get; set; }
			[JsonProperty("domains")]
			public IList<DomainModel> Domains { get; set; }
		}

		[Preserve(AllMembers = true)]
		public class DomainModel
		{
			[JsonProperty("name")]
			public string Name { get; set; }
		}


		/// <summary>
		/// Stays null when the reply has no data key.
		/// </summary>
		[JsonProperty("data")]
		public DataModel Data { get; set; }
		[JsonProperty("result")]
		public string Result { get; set; }
		[JsonProperty("isSuccess")]
		public bool IsSuccess { get; set; }
	}
}
