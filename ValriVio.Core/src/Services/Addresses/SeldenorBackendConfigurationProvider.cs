/*
 * Supplies fixed backend settings: environment, language and application name. The backend service
 * and the session provider place these values into their request URIs.
 */
using MvvmCross;

namespace ValriVio.Core.Services.Addresses
{
    [Preserve(AllMembers = true)]
    public class SeldenorBackendConfigurationProvider : ISeldenorBackendConfigurationProvider
    {
        private readonly Adapters.ISettingsAdapter _settingsAdapter;

        public SeldenorBackendConfigurationProvider(Adapters.ISettingsAdapter settingsAdapter)
        {
            _settingsAdapter = settingsAdapter;           
        }

        public string Environment
        {
            get { return "Work"; }
        }

        public string Language
        {
            get { return "Ger"; }
        }

        public string AppName
        {
            get { return "valriVio"; }
        }

        /// <summary>
        /// The numeric language code is sent with web-API queries. The text Language is sent when a
        /// session ID is requested.
        /// </summary>
        public int LanguageInt
        {
            get { return 0; }
        }
    }
}
