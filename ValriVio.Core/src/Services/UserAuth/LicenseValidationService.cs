/*
 * Works out which app licenses a logged-in user holds by asking the API for license info, using
 * the client number and first user guid from a login response. A wildcard flag in the reply
 * enables every flag of the resulting model at once. Otherwise each of the two tracked app ids is
 * looked up in the returned list and counts only if it is present and not yet expired. The result
 * is a LicenseModel built from the per-app outcome, or LicenseModel.NoLicense when nothing could
 * be read or no app is valid.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Logging;
using ValriVio.Core.Models.API;
using ValriVio.Core.Services.API;

namespace ValriVio.Core.Services.UserAuth
{
    [Preserve(AllMembers = true)]
    public class LicenseValidationService : ILicenseValidationService
    {
        private const string ContactsAppId = "V_AQ_APP";
        private const string DocumentsAppId = "V_AQ_APP_DOC";
        
        private readonly IApiService _apiService;
        private readonly Microsoft.Extensions.Logging.ILogger<LicenseValidationService> _log;

        public LicenseValidationService(IApiService apiService, Microsoft.Extensions.Logging.ILogger<LicenseValidationService> log)
        {
            _apiService = apiService;
            _log = log;
        }

        public async Task<LicenseModel> GetsLicenseAsync(LoginResponseModel result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            
            // A response without any user guid is rejected with an exception rather than with
            // NoLicense, so callers must be ready to catch it.
            if (result.Data?.Guid == null || result.Data.Guid.Any() == false)
            {
                throw new ArgumentException("Model has no user guid", nameof(result));
            }

            var clientId = result.Data.AdrNr;
            var userId = result.Data.Guid.First();
            
            var licenseResponse = await _apiService.GetLicenseInfoAsync(clientId.ToString(), userId);
            if (licenseResponse == null || licenseResponse.Data == null)
            {
                _log.LogWarning("Unable to retrieve license info");
                return LicenseModel.NoLicense;
            }

            if (licenseResponse.Data.IgnoreAppLicenses)
            {
                _log.LogDebug("User has a wildcard license");
                return new LicenseModel(true, true, true);
            }

            if (licenseResponse.Data.AppIds == null)
            {
                _log.LogWarning("Unable to retrieve license info");
                return LicenseModel.NoLicense;    
            }

            var trackerAppIds = new[] {ContactsAppId, DocumentsAppId};
            // Holds one flag per entry of trackerAppIds at the same index, all false until that
            // app id passes both checks in the loop.
            var validationMatrix = new bool[trackerAppIds.Length];
            
            for (var i = 0; i < trackerAppIds.Length; i++)
            {
                // Only the first entry with a matching id is examined, so a later duplicate with a
                // newer expiry date is never seen.
                var appId = licenseResponse.Data.AppIds.FirstOrDefault(x => x.AppId == trackerAppIds[i]);
                if (appId == null)
                {
                    _log.LogWarning("{0} app id has not been not found", trackerAppIds[i]);
                    continue;
                }
                
                // Compared with today's local date, so a license whose expiry date is today still
                // counts as valid, while one dated yesterday does not.
                if (appId.ExpiredDate < DateTime.Now.Date)
                {
                    _log.LogWarning("{0} app id license has expired", trackerAppIds[i]);
                    continue;
                }

                validationMatrix[i] = true;
            }

            if (validationMatrix.Any(x => x))
            {
                // Example: contacts valid and documents expired gives a matrix of {true, false}
                // and a model of (true, true, false); the index lookups keep each flag tied to its
                // app id.
                return new LicenseModel(
                    true, 
                    validationMatrix[Array.IndexOf(trackerAppIds, ContactsAppId)],
                    validationMatrix[Array.IndexOf(trackerAppIds, DocumentsAppId)]
                    );
            }
            
            return LicenseModel.NoLicense;
        }
    }
}
