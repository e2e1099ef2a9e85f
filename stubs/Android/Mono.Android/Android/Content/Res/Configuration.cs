// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The device's configuration: a normal-size phone in portrait, 360 x 640 dp.
using System;
using Android.StandIn;

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
        Square = 3,
    }

    [Flags]
    public enum ScreenLayout
    {
        SizeUndefined = 0x00,
        SizeSmall = 0x01,
        SizeNormal = 0x02,
        SizeLarge = 0x03,
        SizeXlarge = 0x04,
        SizeMask = 0x0f,
        LongNo = 0x10,
        LongYes = 0x20,
        LongMask = 0x30,
        LayoutdirLtr = 0x40,
        LayoutdirRtl = 0x80,
        LayoutdirMask = 0xc0,
    }

    [Flags]
    public enum UiMode
    {
        TypeNormal = 0x01,
        TypeMask = 0x0f,
        NightNo = 0x10,
        NightYes = 0x20,
        NightMask = 0x30,
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Orientation Orientation { get; set; }
        public ScreenLayout ScreenLayout { get; set; }
        public UiMode UiMode { get; set; }
        public int SmallestScreenWidthDp { get; set; }
        public int ScreenWidthDp { get; set; }
        public int ScreenHeightDp { get; set; }
        public int DensityDpi { get; set; }
        public float FontScale { get; set; }
        public Java.Util.Locale Locale { get; set; }

        internal static Configuration ForDevice() => new Configuration
        {
            Orientation = Orientation.Portrait,
            ScreenLayout = ScreenLayout.SizeNormal | ScreenLayout.LongYes | ScreenLayout.LayoutdirLtr,
            UiMode = UiMode.TypeNormal | UiMode.NightNo,
            SmallestScreenWidthDp = Device.ScreenWidthDp,
            ScreenWidthDp = Device.ScreenWidthDp,
            ScreenHeightDp = Device.ScreenHeightDp,
            DensityDpi = (int)(Device.Density * 160),
            FontScale = 1.0f,
            Locale = Java.Util.Locale.Default,
        };
    }

    public class ColorStateList : Java.Lang.Object
    {
        readonly int[][] _states;
        readonly int[] _colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            _states = states ?? Array.Empty<int[]>();
            _colors = colors ?? Array.Empty<int>();
        }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { Array.Empty<int>() }, new[] { (int)color });

        /// <summary>The colour for no particular state.</summary>
        public int DefaultColor => _colors.Length == 0 ? 0 : _colors[_colors.Length - 1];

        /// <summary>
        /// This stub calls a list stateful only when it has more than one state spec; Android calls
        /// it stateful whenever its first spec names at least one state, even if it has just one
        /// spec.
        /// </summary>
        public bool IsStateful => _states.Length > 1;

        public int GetColorForState(int[] stateSet, Android.Graphics.Color defaultColor)
        {
            for (int i = 0; i < _states.Length && i < _colors.Length; i++)
            {
                if (Array.TrueForAll(_states[i], s => s > 0 ? Array.IndexOf(stateSet ?? Array.Empty<int>(), s) >= 0 : Array.IndexOf(stateSet ?? Array.Empty<int>(), -s) < 0))
                {
                    return _colors[i];
                }
            }

            return (int)defaultColor;
        }

        public override string ToString() => "ColorStateList{" + string.Join(",", Array.ConvertAll(_colors, c => "#" + c.ToString("x8"))) + "}";
    }
}
