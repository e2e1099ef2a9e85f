// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The window manager and the device's one display: 1080 x 1920 px at density 3, no navigation bar.
using Android.Graphics;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
    public interface IWindowManager : IJavaObject, Java.Interop.IJavaPeerable
    {
        Display DefaultDisplay { get; }
    }

    sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay => Display.Default;
    }

    public sealed class Display : Java.Lang.Object
    {
        internal static readonly Display Default = new Display();

        Display()
        {
        }

        public int DisplayId => 0;

        public string Name => "Built-in Screen";

        /// <summary>The area apps get (the whole screen: the device has no navigation bar).</summary>
        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetToDefaults();

        public void GetRealMetrics(DisplayMetrics outMetrics) => outMetrics.SetToDefaults();

        public void GetRealSize(Point outSize)
        {
            outSize.X = Device.ScreenWidthPixels;
            outSize.Y = Device.ScreenHeightPixels;
        }

        public void GetSize(Point outSize) => GetRealSize(outSize);
    }
}
