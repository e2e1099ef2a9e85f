/*
 * Loads an image file into a bitmap and, when its decoded byte count exceeds a memory budget,
 * scales it down so the pixel bytes fit that budget with about the same aspect ratio. The budget
 * comes from a system property read through SystemProperties, never below 100 MiB. The bytes per
 * pixel used in the math are estimated from the bitmap's config. The result is then limited to the
 * canvas's maximum bitmap size, and the unscaled original is released once the scaled copy exists.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Java.IO;

namespace Seldenor.DrawingView.Android
{
	internal static class BitmapExtensions
	{
		public static Bitmap LoadBitmapSafe(this string filePath)
		{
			if (!new File(filePath).Exists())
			{
				throw new ArgumentException("File does not exist", nameof(filePath));
			}

			var bitmap = BitmapFactory.DecodeFile(filePath);
			var panelFrameSize = GetPanelFrameSize();
			// Images that already fit the budget are returned as decoded, with no copy.
			if (bitmap.ByteCount <= panelFrameSize)
			{
				return bitmap;
			}

			var bytesPerPixel = GetBytesPerPixel(bitmap);
			var width = bitmap.Width;
			var height = bitmap.Height;

			// Solves width × height × bytesPerPixel = budget with height = width × h / w. For
			// example, an 8000×6000 image at 4 bytes per pixel and a 104857600-byte budget gives
			// sqrt(104857600 / 3) ≈ 5912 wide and 5912 × 6000 / 8000 = 4434 high.
			var newWidth = (int) Math.Sqrt(panelFrameSize / (bytesPerPixel * (double) height / width));
			var newHeight = newWidth * height / width;
			var canvas = new Canvas();
			var maximumBitmapWidth = canvas.MaximumBitmapWidth;
			var maximumBitmapHeight = canvas.MaximumBitmapHeight;
			// Each branch scales the other side by the same factor as the side being capped, so
			// the aspect ratio is kept while one side shrinks to the canvas limit.
			if ((newWidth > maximumBitmapWidth) && (newHeight > maximumBitmapHeight))
			{
				if (newWidth > newHeight)
				{
					// ReSharper disable once PossibleLossOfFraction
					newHeight = (maximumBitmapWidth * newHeight) / newWidth;
					newWidth = maximumBitmapWidth;
				}
				else
				{
					// ReSharper disable once PossibleLossOfFraction
					newWidth = (maximumBitmapHeight * newWidth) / newHeight;
					newHeight = maximumBitmapHeight;
				}
			}
			else if (newWidth > maximumBitmapWidth)
			{
				// ReSharper disable once PossibleLossOfFraction
				newHeight = (maximumBitmapWidth * newHeight) / newWidth;
				newWidth = maximumBitmapWidth;
			}
			else if (newHeight > maximumBitmapHeight)
			{
				// ReSharper disable once PossibleLossOfFraction
				newWidth = (maximumBitmapHeight * newWidth) / newHeight;
				newHeight = maximumBitmapHeight;
			}

			// This final clamp keeps both sides within the canvas limits even if the proportional
			// rescale left the other side over its own limit.
			newWidth = Math.Min(newWidth, canvas.MaximumBitmapWidth);
			newHeight = Math.Min(newHeight, canvas.MaximumBitmapHeight);
			var newBitmap = Bitmap.CreateScaledBitmap(bitmap, newWidth, newHeight, false);
			// Released only after CreateScaledBitmap, which reads the source pixels.
			bitmap.Recycle();
			bitmap.Dispose();
			return newBitmap;
		}

		/// <summary>
		/// Maps a bitmap config to an approximate per-pixel byte size for the budget math. Any
		/// config not listed falls back to 1.
		/// </summary>
		private static int GetBytesPerPixel(Bitmap bitmap)
		{
			var config = bitmap.GetConfig();
			if (config == Bitmap.Config.Argb8888)
			{
				return 4;
			}

			if (config == Bitmap.Config.Alpha8)
			{
				return 1;
			}

#pragma warning disable 618
			// Suppress Lint "Obsolete" warning in following lines.
			if (config == Bitmap.Config.Argb4444)
#pragma warning restore 618
			{
				return 2;
			}

			// Hardware and RgbaF16 are compared only when running on Android O or later.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O && config == Bitmap.Config.Hardware)
			{
				return 1;
			}

			if (Build.VERSION.SdkInt >= BuildVersionCodes.O && config == Bitmap.Config.RgbaF16)
			{
				return 8;
			}

			if (config == Bitmap.Config.Rgb565)
			{
				return 2;
			}
			
			return 1;
		}

		private static int GetPanelFrameSize()
		{
			var value = SystemProperties.Read("ro.hwui.max_texture_allocation_size");
			// A missing, empty or non-numeric property value falls back to the 100 MiB default.
			if (string.IsNullOrEmpty(value) || !int.TryParse(value, out var size))
			{
				return 100 * 1024 * 1024;
			}

			return Math.Max(size, 100 * 1024 * 1024);
		}
	}
}
