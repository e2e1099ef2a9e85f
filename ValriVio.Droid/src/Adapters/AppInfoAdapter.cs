/*
 * Reports the version name of the running package, read from the Android package manager, or an
 * empty string if that lookup throws for any reason.
 */
using Android.App;
using Android.Content.PM;
using ValriVio.Core.Adapters;
using Preserve = MvvmCross.PreserveAttribute;

namespace ValriVio.Droid.Adapters
{
    [Preserve(AllMembers = true)]
    public class AppInfoAdapter : IAppInfoAdapter
    {
        public string AppVersion
        {
            get
            {
                try
                {
                    return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.MetaData).VersionName;
                }
                catch
                {
                    // Any failure yields empty text rather than an exception.
                    return string.Empty;
                }
            }
        }
    }
}
