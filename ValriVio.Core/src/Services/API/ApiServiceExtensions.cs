/*
 * Lets callers run a backend function by name while the web service URL, login, password and
 * domain are all read from the settings adapter, so each call uses whatever the settings hold at
 * that moment.
 */
using MvvmCross;
using System.Threading.Tasks;
using ValriVio.Core.Adapters;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public static class ApiServiceExtensions
    {
        public static Task<TResponse> ExecuteFunctionAsync<TResponse>(this IApiService self, string function, ISettingsAdapter settingsAdapter)
        {
            return self.ExecuteFunctionAsync<TResponse>(
                settingsAdapter.SeldenorWebserviceURL,
                settingsAdapter.Login,
                settingsAdapter.Password,
                settingsAdapter.SeldenorDomain,
                function);
        }
    }
}
