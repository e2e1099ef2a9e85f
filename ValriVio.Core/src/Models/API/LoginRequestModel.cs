/*
 * Login request body sent as JSON under the username and password keys, and compared by value.
 */
using System.Collections.Generic;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API
{
	[Preserve(AllMembers = true)]
	public class LoginRequestModel
	{
		[JsonProperty("username")]
		public string Username { get; }
		[JsonProperty("password")]
		public string Password { get; }

		public LoginRequestModel(
			string username,
			string password
		)
		{
			Username = username;
			Password = password;
		}

		/// <summary>
		/// Equal when both strings match ordinally; two nulls also count as a match.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is LoginRequestModel requestModel &&
				   Username == requestModel.Username &&
				   Password == requestModel.Password;
		}

		public override int GetHashCode()
		{
			int hashCode = 568732665;
			// EqualityComparer hashes a null string as 0, so missing credentials still hash
			// without throwing.
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Username);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Password);
			return hashCode;
		}
	}


}
