/*
 * Models the WebAPI service reply and derives the error flag only from its success flag.
 */
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class SeldenorWebApiResponseModel : IApiResponseModel
	{
		[JsonProperty("strData")]
		public string StrData { get; set; }

		[JsonProperty("strByteData")]
		public string StrByteData { get; set; }
		
		[JsonProperty("isSuccess")]
		public bool IsSuccess { get; set; }

		[JsonProperty("Result")]
		public string Result { get; set; }

		/// <summary>
		/// A missing "isSuccess" leaves the value false, so such a reply counts as an error.
		/// </summary>
		[JsonIgnore]
		public bool HasError => !IsSuccess;
	}
}
