/*
 * Models the reply that opens a backend session. It carries the session id and server build and
 * path details, and keeps the inherited error handling.
 */
using System;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class SessionResponseModel : SeldenorBackendResponseModel
	{
		/// <summary>
		/// nameof makes the key "Session". An invalid session id shows up as error family 3 with
		/// code 51, which IsSessionIdInvalid checks.
		/// </summary>
		[JsonProperty(nameof(Session))]
		public SessionModel Session { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class SessionModel
	{
		/// <summary>
		/// The id is read as a Guid, so a value that is not in Guid form makes deserialization
		/// fail.
		/// </summary>
		[JsonProperty("SessionID")]
		public Guid SessionId { get; set; }

		[JsonProperty(nameof(BuildVersion))]
		public string BuildVersion { get; set; }

		[JsonProperty(nameof(BuildDate))]
		public string BuildDate { get; set; }

		[JsonProperty(nameof(ServerPath))]
		public string ServerPath { get; set; }

		[JsonProperty(nameof(SubDomainPath))]
		public string SubDomainPath { get; set; }

		[JsonProperty(nameof(AbsoluteDomainPath))]
		public string AbsoluteDomainPath { get; set; }
	}
}
