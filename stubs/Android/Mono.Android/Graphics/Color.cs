// Part of the Android host stand-in (Mono.Android): Android.Graphics.Color, an ARGB colour value,
// written from the app's calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Graphics
{
    /// <summary>
    /// A colour as Android packs it into an int: 0xAARRGGBB.
    /// </summary>
    public struct Color
    {
        private readonly int _argb;

        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color Red = new Color(255, 0, 0);

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = ((a & 0xFF) << 24) | ((r & 0xFF) << 16) | ((g & 0xFF) << 8) | (b & 0xFF);
        }

        public byte A => (byte)((_argb >> 24) & 0xFF);
        public byte R => (byte)((_argb >> 16) & 0xFF);
        public byte G => (byte)((_argb >> 8) & 0xFF);
        public byte B => (byte)(_argb & 0xFF);

        public int ToArgb() => _argb;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        /// <summary>
        /// Accepts "#RRGGBB", "#AARRGGBB" and the colour names Android knows; anything else throws.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString == null)
            {
                // A null string throws ArgumentNullException here, where Android's parseColor
                // fails with Java's NullPointerException.
                throw new ArgumentNullException(nameof(colorString));
            }

            if (colorString.Length > 0 && colorString[0] == '#')
            {
                var hex = colorString.Substring(1);
                if ((hex.Length == 6 || hex.Length == 8)
                    && uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
                {
                    if (hex.Length == 6)
                    {
                        value |= 0xFF000000;
                    }

                    return new Color(unchecked((int)value));
                }
            }
            else if (Names.TryGetValue(colorString.ToLowerInvariant(), out var named))
            {
                return new Color(unchecked((int)named));
            }

            // Unknown input throws System.ArgumentException here, where Mono.Android raises Java's
            // IllegalArgumentException.
            throw new ArgumentException("Unknown color", nameof(colorString));
        }

        private static readonly Dictionary<string, uint> Names = new Dictionary<string, uint>
        {
            ["black"] = 0xFF000000, ["darkgray"] = 0xFF444444, ["darkgrey"] = 0xFF444444,
            ["gray"] = 0xFF888888, ["grey"] = 0xFF888888, ["lightgray"] = 0xFFCCCCCC,
            ["lightgrey"] = 0xFFCCCCCC, ["white"] = 0xFFFFFFFF, ["red"] = 0xFFFF0000,
            ["green"] = 0xFF00FF00, ["blue"] = 0xFF0000FF, ["yellow"] = 0xFFFFFF00,
            ["cyan"] = 0xFF00FFFF, ["magenta"] = 0xFFFF00FF, ["aqua"] = 0xFF00FFFF,
            ["fuchsia"] = 0xFFFF00FF, ["lime"] = 0xFF00FF00, ["maroon"] = 0xFF800000,
            ["navy"] = 0xFF000080, ["olive"] = 0xFF808000, ["purple"] = 0xFF800080,
            ["silver"] = 0xFFC0C0C0, ["teal"] = 0xFF008080
        };

        public static implicit operator int(Color color) => color._argb;

        public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";
    }
}
