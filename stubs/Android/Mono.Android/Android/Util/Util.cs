// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Display metrics of the device (a 360 x 640 dp phone at density 3), TypedValue, and the log, whose
// lines go to the device (Device.LogWritten).
using System;
using Android.Runtime;
using Android.StandIn;

namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Low = 120,
        Medium = 160,
        Default = 160,
        Tv = 213,
        High = 240,
        Xhigh = 320,
        Xxhigh = 480,
        Xxxhigh = 640,
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics()
        {
        }

        public float Density { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }
        public float ScaledDensity { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }

        public void SetTo(DisplayMetrics o)
        {
            Density = o.Density;
            DensityDpi = o.DensityDpi;
            ScaledDensity = o.ScaledDensity;
            WidthPixels = o.WidthPixels;
            HeightPixels = o.HeightPixels;
            Xdpi = o.Xdpi;
            Ydpi = o.Ydpi;
        }

        /// <summary>Fills in the device's screen: 1080 x 1920 px, density 3 (480 dpi).</summary>
        public void SetToDefaults()
        {
            Density = Device.Density;
            DensityDpi = (DisplayMetricsDensity)(int)(Device.Density * 160);
            ScaledDensity = Device.Density;
            WidthPixels = Device.ScreenWidthPixels;
            HeightPixels = Device.ScreenHeightPixels;
            Xdpi = Device.Density * 160;
            Ydpi = Device.Density * 160;
        }

        internal static DisplayMetrics ForDevice()
        {
            var metrics = new DisplayMetrics();
            metrics.SetToDefaults();
            return metrics;
        }

        public override string ToString() => "DisplayMetrics{density=" + Density + ", width=" + WidthPixels + ", height=" + HeightPixels + "}";
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5,
    }

    public class TypedValue : Java.Lang.Object
    {
        public const int TypeNull = 0x00;
        public const int TypeReference = 0x01;
        public const int TypeAttribute = 0x02;
        public const int TypeString = 0x03;
        public const int TypeFloat = 0x04;
        public const int TypeDimension = 0x05;
        public const int TypeIntDec = 0x10;
        public const int TypeIntHex = 0x11;
        public const int TypeIntBoolean = 0x12;
        public const int TypeIntColorArgb8 = 0x1c;
        public const int TypeIntColorRgb8 = 0x1d;

        public TypedValue()
        {
        }

        public int Type { get; set; }
        public int Data { get; set; }
        public int ResourceId { get; set; }
        public int AssetCookie { get; set; }
        public int Density { get; set; }
        public Java.Lang.ICharSequence String { get; set; }

        /// <summary>
        /// A String takes priority. Without one, every type from TypeIntDec up gives Data in
        /// decimal, so a TypeIntHex value prints as decimal, a boolean as 0 or 1, and a colour as a
        /// plain number, where Android gives 0x…, true/false and #aarrggbb. Floats and dimensions
        /// give null here, where Android gives their text.
        /// </summary>
        public string CoerceToString() => String?.ToString() ?? (Type >= TypeIntDec ? Data.ToString() : null);

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Px:
                    return value;
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt:
                    return value * metrics.Xdpi * (1.0f / 72);
                case ComplexUnitType.In:
                    return value * metrics.Xdpi;
                case ComplexUnitType.Mm:
                    return value * metrics.Xdpi * (1.0f / 25.4f);
                default:
                    return 0;
            }
        }
    }

    public interface IAttributeSet : IJavaObject, Java.Interop.IJavaPeerable
    {
    }

    public class AndroidException : Java.Lang.Throwable
    {
        public AndroidException()
        {
        }

        public AndroidException(string message) : base(message)
        {
        }

        public AndroidException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7,
    }

    public static class Log
    {
        public static int Verbose(string tag, string msg) => Write(LogPriority.Verbose, tag, msg);
        public static int Verbose(string tag, string format, params object[] args) => Write(LogPriority.Verbose, tag, Format(format, args));
        public static int Debug(string tag, string msg) => Write(LogPriority.Debug, tag, msg);
        public static int Debug(string tag, string format, params object[] args) => Write(LogPriority.Debug, tag, Format(format, args));
        public static int Info(string tag, string msg) => Write(LogPriority.Info, tag, msg);
        public static int Info(string tag, string format, params object[] args) => Write(LogPriority.Info, tag, Format(format, args));
        public static int Warn(string tag, string msg) => Write(LogPriority.Warn, tag, msg);
        public static int Warn(string tag, string format, params object[] args) => Write(LogPriority.Warn, tag, Format(format, args));
        public static int Warn(string tag, Java.Lang.Throwable tr) => Write(LogPriority.Warn, tag, tr?.ToString());
        public static int Warn(string tag, string msg, Java.Lang.Throwable tr) => Write(LogPriority.Warn, tag, msg + System.Environment.NewLine + tr);
        public static int Error(string tag, string msg) => Write(LogPriority.Error, tag, msg);
        public static int Error(string tag, string format, params object[] args) => Write(LogPriority.Error, tag, Format(format, args));
        public static int Error(string tag, string msg, Java.Lang.Throwable tr) => Write(LogPriority.Error, tag, msg + System.Environment.NewLine + tr);
        public static int Wtf(string tag, string msg) => Write(LogPriority.Assert, tag, msg);
        public static int WriteLine(LogPriority priority, string tag, string msg) => Write(priority, tag, msg);

        public static bool IsLoggable(string tag, LogPriority level) => level >= LogPriority.Info;

        /// <summary>string.Format(format, args), as Xamarin's overloads do (no args: the text as it is).</summary>
        static string Format(string format, object[] args) => args == null || args.Length == 0 ? format : string.Format(format, args);

        /// <summary>
        /// The result is the message's character count, tag excluded, where Android returns the
        /// number of bytes written; a null message is written as empty and gives 0.
        /// </summary>
        static int Write(LogPriority priority, string tag, string msg)
        {
            Device.WriteLog(priority, tag, msg ?? string.Empty);
            return (msg ?? string.Empty).Length;
        }
    }
}
