/*
 * Only an invalid username/password or an invalid license calls for logging out; every other
 * result returns false.
 */
using MvvmCross;

namespace ValriVio.Core.Models.API.Credentials
{
    [Preserve(AllMembers = true)]
	public static class CredentialsValidationResultExtensions
	{
		public static bool ShouldLogOut(this CredentialsValidationResult self) =>
			self == CredentialsValidationResult.InvalidUsernamePassword
			|| self == CredentialsValidationResult.InvalidLicense;
	}
}
