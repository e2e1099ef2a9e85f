/*
 * Outcomes of a credentials check. Unknown comes first, so it is the default value 0, and Valid
 * comes last.
 */
using MvvmCross;

namespace ValriVio.Core.Models.API.Credentials
{
    [Preserve(AllMembers = true)]
    public enum CredentialsValidationResult
    {
        Unknown,

        NotAuthenticated,

        Failed,

        TooEarly,

        InvalidUsernamePassword,

        InvalidLicense,

        Valid,
    }
}
