/*
 * Defines the backend reply's error object and derives the failure flag from whether one is
 * present. The helpers recognise two specific error conditions by their family, code, layer and
 * text values.
 */
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class SeldenorBackendResponseModel : IApiResponseModel
	{
		[JsonProperty("error")]
		public SeldenorBackendErrorModel Error { get; set; }

		/// <summary>
		/// The property is virtual so that the multi-query response can widen it to cover its
		/// tasks.
		/// </summary>
		[JsonIgnore]
		public virtual bool HasError => Error != null;
	}

	[Preserve(AllMembers = true)]
	public class SeldenorBackendErrorModel
	{
		[JsonProperty("family")]
		public int Family { get; set; }

		[JsonProperty("layer")]
		public string Layer { get; set; }

		[JsonProperty("code")]
		public int Code { get; set; }

		[JsonProperty("text")]
		public string Text { get; set; }
	}

	[Preserve(AllMembers = true)]
	public static class SeldenorBackendResponseModelExtensions
	{
		/// <summary>
		/// This check accepts a null response and returns false for it; only family 3 with code 51
		/// matches.
		/// </summary>
		public static bool IsSessionIdInvalid(this SeldenorBackendResponseModel self) =>
			self != null && self.Error != null && self.Error.Family == 3 && self.Error.Code == 51;

		/// <summary>
		/// Unlike IsSessionIdInvalid, this dereferences self directly, so callers must pass a
		/// non-null response. All four values must match exactly, including the case of the text.
		/// </summary>
		public static bool IsWebclientProcessError(this SeldenorBackendResponseModel self) =>
			self.Error != null &&
				self.Error.Family == 3 && self.Error.Code == 2000 && self.Error.Layer == "Server(call)" &&
				self.Error.Text == "IPC process (WebClient) ended unexpectedly";
	}
}
