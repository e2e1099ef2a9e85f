/*
 * Carries the server's handshake reply: a return code and message, the server's version, a data
 * version number, a success flag and a result text, each read from the JSON key on its property.
 */
using System;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API
{
	[Preserve(AllMembers = true)]
	public class HandshakeResponseModel
	{
		[JsonProperty("ReturnCode")]
		public int ReturnCode { get; set; }
		[JsonProperty("Message")]
		public string Message { get; set; }
		[JsonProperty("ServerVersion")]
		public Version ServerVersion { get; set; }
		[JsonProperty("SeldenorMobileDataVersion")]
		public int SeldenorMobileDataVersion { get; set; }
		[JsonProperty("isSuccess")]
		public bool IsSuccess { get; set; }
		[JsonProperty("Result")]
		public string Result { get; set; }
	}
}
