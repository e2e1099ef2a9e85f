/*
 * Reads one Android system property by running getprop as a child process and returning the first
 * line of its output. On any exception the failure is logged and null is returned.
 */
using System;
using Android.Util;
using Java.IO;
using Java.Lang;
namespace Seldenor.DrawingView.Android
{
	// https://android.googlesource.com/platform/frameworks/base.git/+/master/core/java/android/os/SystemProperties.java
	internal static class SystemProperties
	{
		private const string Tag = "SystemProperties";
		private const string SYSTEM_GETPROP_FILE = "/system/bin/getprop";

		public static string Read(string property)
		{
			if (property == null)
			{
				throw new ArgumentNullException(nameof(property));
			}

			Process p = null;
			BufferedReader reader = null;
			try
			{
				p = 
					new ProcessBuilder()
						.Command(SYSTEM_GETPROP_FILE, property)
						.RedirectErrorStream(true)
						.Start();
					
				reader = 
					new BufferedReader(new InputStreamReader(p.InputStream));
				
				// Only the first line is returned. If the process gives no output, ReadLine yields
				// null.
				return reader.ReadLine();
			}
			catch (System.Exception ex)
			{
				Log.Error(Tag, $"Failed to read property {property} from {SYSTEM_GETPROP_FILE}", ex);
				return null;
			}
			finally
			{
				if (reader != null)
				{
					try
					{
						reader.Close();
					}
					catch (IOException)
					{
					}

					p?.Destroy();
				}
			}
		}
	}
}
