/*
 * Supplies screen, orientation, device and OS facts for shared code, measured from the current
 * activity at the time each member is read. CalculateScreenSize fills four cached fields once, on
 * first use: the density scale and the width, height and status bar height converted from pixels
 * to density-independent points. The size properties and the soft-button bar properties call it
 * before they read those fields, so the scale is always set when they divide by it. The
 * soft-button bar sizes are not cached; each read compares the display's full size with the app's
 * usable size again.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Hardware.Lights;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Device;
using Xamarin.Essentials;
using Preserve = MvvmCross.PreserveAttribute;

namespace ValriVio.Droid.Adapters
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class DeviceInfoAdapter : IDeviceInfoAdapter
    {
        /// <summary>
        /// Cached values stay null until CalculateScreenSize runs, and all four are then filled
        /// together.
        /// </summary>
        private int? _widthInDpi;
        private int? _heightInDpi;
        private int? _statusBarHeightInDpi;
        private float? _scale;

        private Activity Activity => Platform.CurrentActivity;

        private IWindowManager WindowManager => Activity.GetSystemService(Android.Content.Context.WindowService).JavaCast<IWindowManager>();

        private Resources Resources => Activity.Resources;

        /// <summary>
        /// Counts a device as a tablet when the screen size class is large or extra large.
        /// </summary>
        private bool IsTablet => ((int)Resources.Configuration.ScreenLayout & (int)ScreenLayout.SizeMask) >= (int)ScreenLayout.SizeLarge;

        private bool IsSmartphone => !IsTablet;

        /// <summary>
        /// Display.GetRealSize needs API 17, so the soft-button properties report 0 on older
        /// versions.
        /// </summary>
        private bool IsJellyBeanMr1 => (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.JellyBeanMr1;

        private void CalculateScreenSize()
        {
            // The cache is never cleared, so values measured in one orientation are still returned
            // after the device rotates.
            if (_widthInDpi == null || _heightInDpi == null || _statusBarHeightInDpi == null || _scale == null)
            {
                var display = WindowManager.DefaultDisplay;

                // Density is pixels per point, for example 2.625 on a 420 dpi screen.
                _scale = Resources.DisplayMetrics.Density;

                var metrics = new DisplayMetrics();

                display.GetMetrics(metrics);

                float width = metrics.WidthPixels;
                float height = metrics.HeightPixels;

                // Casting to int drops the fraction: 1080 px / 2.625 gives 411.43 and is stored as
                // 411.
                _widthInDpi = (int)(width / _scale);
                _heightInDpi = (int)(height / _scale);

                // Looks up the system's own status bar height dimension by name in the "android"
                // package instead of hard-coding a value.
                int statusBarIdentifier = Resources.GetIdentifier("status_bar_height", "dimen", "android");
                int statusBarHeightInPixels = Resources.GetDimensionPixelSize(statusBarIdentifier);

                _statusBarHeightInDpi = (int)(statusBarHeightInPixels / _scale);
            }
        }

        public float ScreenHeightInPoints
        {
            get
            {
                CalculateScreenSize();
                // The null-forgiving read is valid because CalculateScreenSize sets this field
                // just before.
                return _heightInDpi!.Value;
            }
        }

        public float ScreenWidthInPoints
        {
            get
            {
                CalculateScreenSize();
                return _widthInDpi!.Value;
            }
        }

        public float StatusBarHeightInPoints
        {
            get
            {
                CalculateScreenSize();
                return _statusBarHeightInDpi!.Value;
            }
        }

        public float SoftButtonsBarHeightInPoints
        {
            get
            {
                CalculateScreenSize();

                // CalculateScreenSize runs first even when the result is 0, so the scale is ready
                // for the division below.
                if (!IsJellyBeanMr1)
                {
                    return 0;
                }

                var windowManager = WindowManager;

                var display = windowManager.DefaultDisplay;
                var realDisplaySize = new Point();
                display.GetRealSize(realDisplaySize);

                var displayMetrics = new DisplayMetrics();
                windowManager.DefaultDisplay.GetMetrics(displayMetrics);

                // Real height minus usable height is the navigation bar in pixels; for example
                // 2340 - 2214 = 126 px, divided by 2.625, gives 48 points.
                return (realDisplaySize.Y - displayMetrics.HeightPixels) / _scale!.Value;
            }
        }

        public float SoftButtonsBarWidthInPoints
        {
            get
            {
                CalculateScreenSize();

                if (!IsJellyBeanMr1)
                {
                    return 0;
                }

                var windowManager = WindowManager;

                var display = windowManager.DefaultDisplay;
                var realDisplaySize = new Point();
                display.GetRealSize(realDisplaySize);

                var displayMetrics = new DisplayMetrics();
                windowManager.DefaultDisplay.GetMetrics(displayMetrics);

                // Non-zero mainly when the navigation bar sits at the side of the screen, as in
                // landscape on some phones.
                return (realDisplaySize.X - displayMetrics.WidthPixels) / _scale!.Value;
            }
        }

        public DeviceOrientation Orientation
        {
            get
            {
                var orientation = Resources.Configuration.Orientation;

                // Any value other than Landscape, including undefined, is reported as Portrait.
                return orientation == Android.Content.Res.Orientation.Landscape ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            }
        }

        public ValriVio.Core.Models.Device.DeviceInfo DeviceInfo => new ValriVio.Core.Models.Device.DeviceInfo(Build.Manufacturer, Build.Model, Build.Device);

        /// <summary>
        /// The version is built from the API level as major with minor 0, for example API 30
        /// becomes 30.0; Release holds the user-visible version string.
        /// </summary>
        public OSInfo OSInfo => new OSInfo(OSType.Android, Build.VERSION.Release, new System.Version((int)Build.VERSION.SdkInt, 0));

        /// <summary>
        /// No insets are measured here; the default value of Thickness&lt;float&gt; is returned.
        /// </summary>
        public Thickness<float> SafeAreaInsets => default(Thickness<float>);

        /// <summary>
        /// Java locale strings use an underscore, for example "en_US".
        /// </summary>
        public string DeviceLanguage => Java.Util.Locale.Default.ToString();
    }
}
