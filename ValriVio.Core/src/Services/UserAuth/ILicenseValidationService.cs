/*
 * Turns a LoginResponseModel into a LicenseModel through one async call.
 */
using ValriVio.Core.Models.API;
using ValriVio.Core.Services.UserAuth;
using MvvmCross;
using MvvmCross.Plugin;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.UserAuth
{
    [Preserve(AllMembers = true)]
    public interface ILicenseValidationService
    {
        Task<LicenseModel> GetsLicenseAsync(LoginResponseModel result);
    }
}
