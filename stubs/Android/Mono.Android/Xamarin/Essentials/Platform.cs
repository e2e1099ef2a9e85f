// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The Android-only part of Xamarin.Essentials (the served netstandard package has no Platform type):
// the current activity and the application context come from the device.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Application application)
        {
            Device.RegisterApplication(application);
        }

        public static void Init(Activity activity, Bundle bundle)
        {
            Device.RegisterApplication(activity.Application);
        }

        /// <summary>The activity on top (the one created, started or resumed last and not destroyed), or null.</summary>
        public static Activity CurrentActivity => Device.CurrentActivity;

        public static Context AppContext => Device.Application;

        /// <summary>Permission requests are granted on this device, so there is nothing waiting for the result.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
