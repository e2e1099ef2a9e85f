/*
 * Password-reset request body that names the user by username or email and asks whether to deliver
 * by SMS.
 */
using Newtonsoft.Json;
using MvvmCross;

namespace ValriVio.Core.Models.API
{
    [Preserve(AllMembers = true)]
	public class UserPasswordLostRequestModel
    {
		[JsonProperty("userName_or_email")]
        public string UserNameOrEmail { get; }
		[JsonProperty("send2sms")]
		public bool Send2Sms { get; }

        /// <summary>
        /// sendToSms is serialized under the key "send2sms".
        /// </summary>
        public UserPasswordLostRequestModel(string userNameOrEmail, bool sendToSms)
        {
            UserNameOrEmail = userNameOrEmail;
            Send2Sms = sendToSms;
        }
    }
}
