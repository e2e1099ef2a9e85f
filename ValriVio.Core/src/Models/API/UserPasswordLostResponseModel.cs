/*
 * Reads the password-reset reply: a success flag and a result text.
 */
using Newtonsoft.Json;
using MvvmCross;

namespace ValriVio.Core.Models.API
{
    [Preserve(AllMembers = true)]
	public class UserPasswordLostResponseModel
    {
		[JsonProperty("result")]
        public string Result { get; set; }
		[JsonProperty("isSuccess")]
        public bool IsSuccess { get; set; }
    }
}
