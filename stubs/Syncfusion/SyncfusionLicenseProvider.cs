// Stand-in for Syncfusion.Licensing: the licence registration, written from the app's calls
// (SyncfusionLicenseProvider.RegisterLicense(key) at start). It only records the key.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The key last registered, or null.</summary>
        internal static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }
}
