/*
 * Reads the user group reply: a success flag, an error message and a data block that offers the
 * value both as one text and as a string array.
 */
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API
{
	[Preserve(AllMembers = true)]
	public class UsergroupResponseModel
	{
		[Preserve(AllMembers = true)]
		public class DataModel
		{
			[JsonProperty("valueText")]
			public string ValueText { get; set; }
			[JsonProperty("valueArray")]
			public string[] ValueArray { get; set; }
		}
		[JsonProperty("data")]
		public DataModel Data { get; set; }
		[JsonProperty("isSuccess")]
		public bool IsSuccess { get; set; }
		[JsonProperty("errorMessage")]
		public string ErrorMessage { get; set; }
	}
}
