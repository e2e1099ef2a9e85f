/*
 * Both public methods resolve the package name through GetPackageName, so a StoreApp outside its
 * three cases throws NotSupportedException from either. Installation is checked through the
 * application context. The listing is started from the activity that is current at the time of the
 * call.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Microsoft.Extensions.Logging;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Enums;
using Xamarin.Essentials;
using Preserve = MvvmCross.PreserveAttribute;
using Uri = Android.Net.Uri;

namespace ValriVio.Droid.Adapters
{
    /// <summary>
    /// Checks for the Microsoft Office apps by their Play Store package names and opens their
    /// store listing.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class PlayStoreAdapter : IAppStoreAdapter
    {
        private readonly ILogger<PlayStoreAdapter> _logger;

        private Activity Activity => Platform.CurrentActivity;

        public PlayStoreAdapter(ILogger<PlayStoreAdapter> logger)
        {
            _logger = logger;
        }

        public bool IsAppAvailable(StoreApp app)
        {
            try
            {
                // GetPackageInfo throws NameNotFoundException for a package that is not installed,
                // and that is the only exception turned into false; the returned info itself is
                // not used.
                Application.Context.PackageManager.GetPackageInfo(GetPackageName(app), PackageInfoFlags.MetaData);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Completes with false when no app on the device can show the listing.
        /// </summary>
        public Task<bool> OpenStoreListingAsync(StoreApp app)
        {
            var storeIntent = new Intent(Intent.ActionView, Uri.Parse("market://details?id=" + GetPackageName(app)));

            // ResolveActivity returns null when no installed app handles the market scheme, such
            // as on a device without a store; starting the intent anyway would throw
            // ActivityNotFoundException.
            if (storeIntent.ResolveActivity(Activity.PackageManager) == null)
            {
                _logger.LogError("Cannot open the store listing: no activity to handle the intent");
                return Task.FromResult(false);
            }

            Activity.StartActivity(storeIntent);

            return Task.FromResult(true);
        }

        private static string GetPackageName(StoreApp app)
        {
            return app switch
            {
                StoreApp.Word => "com.microsoft.office.word",
                StoreApp.Excel => "com.microsoft.office.excel",
                StoreApp.Office => "com.microsoft.office.officehubrow",
                _ => throw new NotSupportedException()
            };
        }
    }
}
