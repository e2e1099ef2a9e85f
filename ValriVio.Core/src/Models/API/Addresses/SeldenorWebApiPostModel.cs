/*
 * Models the JSON body posted to the WebAPI service. It names the app, client, post id and
 * function to call, gives its input as text and as a string of byte data, and sets flags for
 * handshake, compression, waiting and keeping the process alive.
 */
using System;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[MvvmCross.Preserve(AllMembers = true)]
	public class SeldenorWebApiPostModel
	{
		[JsonProperty("sAppName")]
		public string AppName { get; set; }

		[JsonProperty("sClientID")]
		public Guid ClientId { get; set; }

		/// <summary>
		/// nameof makes the JSON key the literal "Language".
		/// </summary>
		[JsonProperty(nameof(Language))]
		public int Language { get; set; }

		[JsonProperty("sPostGUID")]
		public Guid PostGuid { get; set; }

		/// <summary>
		/// The property name differs from its key; code must use IgnoreShareHands, which serializes
		/// as "bIgnoreShakeHands".
		/// </summary>
		[JsonProperty("bIgnoreShakeHands")]
		public bool IgnoreShareHands { get; set; }

		[JsonProperty("bCompressed")]
		public bool Compressed { get; set; }

		[JsonProperty("sFunctionName")]
		public string FunctionName { get; set; }

		[JsonProperty("sInputData")]
		public string InputData { get; set; }

		[JsonProperty("byInputData")]
		public string ByInputData { get; set; }

		[JsonProperty("iWaitMinutes")]
		public int WaitMinutes { get; set; }

		[JsonProperty("bKeepProcessAlive")]
		public bool KeepProcessAlive { get; set; }
	}
}
