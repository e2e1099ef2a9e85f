// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The device is a generic Android 11 (API 30) phone.
using Android.Runtime;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Base = 1,
        JellyBean = 16,
        JellyBeanMr1 = 17,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
    }

    public static class Build
    {
        /// <summary>
        /// These values and VERSION are fixed whatever the host; Android reads each one from the
        /// device's build properties.
        /// </summary>
        public static string Manufacturer => "Google";
        public static string Brand => "google";
        public static string Model => "Android SDK built for x86_64";
        public static string Device => "generic_x86_64";
        public static string Product => "sdk_phone_x86_64";
        public static string Hardware => "ranchu";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
            public static string Release => "11";
            public static string Incremental => "standin";
        }
    }

    public interface IBinder : IJavaObject, Java.Interop.IJavaPeerable
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>The device's storage folders (under $HOME/storage).</summary>
    public static class Environment
    {
        public const string DirectoryAlarms = "Alarms";
        public const string DirectoryDcim = "DCIM";
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDownloads = "Download";
        public const string DirectoryMovies = "Movies";
        public const string DirectoryMusic = "Music";
        public const string DirectoryPictures = "Pictures";
        public const string MediaMounted = "mounted";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Android.StandIn.Device.DataPath("storage"));

        /// <summary>
        /// Always reports mounted, unlike Android, which gives the storage's current state.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;

        /// <summary>$HOME/storage/&lt;type&gt;, created when missing.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(type == null ? Android.StandIn.Device.DataPath("storage") : Android.StandIn.Device.DataPath("storage", type));
    }
}
