using System;
using System.Drawing;
using MvvmCross;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public static class ColorExtensions
	{
		/// <summary>
		/// Gets a unique color.
		/// </summary>
		/// <returns>The unique color.</returns>
		public static Color GetUniqueColor(this object self)
		{
			//generate an integer based on the objects hash code
			int hash = Math.Abs(self.GetHashCode()) % 0x1000000;

			//extract the red, green, and blue components
			int red = hash >> 16;
			// The hash is masked to 24 bits and split into bytes. For example, 0x12ABCD gives red
			// 0x12, green 0xAB, blue 0xCD.
			int green = (hash >> 8) & 255;
			int blue = hash & 255;

			//return the resulting color
			return Color.FromArgb(red, green, blue);
		}

		/// <summary>
		/// Gets the contrast color.
		/// </summary>
		/// <returns>The contrast color.</returns>
		/// <param name="color">Color.</param>
		public static Color GetContrastColor(this Color color)
		{
			//
			// See: https://stackoverflow.com/questions/1855884/determine-font-color-based-on-background-color
			//

			double luma = (299d * color.R + 587d * color.G + 114d * color.B) / 1000d;

            // The weights sum to 1000, so luma ranges from 0 to 255. White gives 255 and gets
            // black text; pure blue gives about 29 and gets white text.
            if (luma >= 128.0)
            {
                return Color.Black;
            }

            return Color.White;
		}

		/// <summary>
		/// Gets the 24bit representation of this color.
		/// </summary>
		/// <returns>The 24 bit representation.</returns>
		public static string Get24BitRepresentation(this Color self)
		{
			// The output has no alpha channel. Pure red formats as "0xFF0000".
			return string.Format("0x{0:X2}{1:X2}{2:X2}", self.R, self.G, self.B);
		}
	}
}
