/*
 * Version gates per platform that compare only the major component of OSInfo.Version.
 */
using MvvmCross;

namespace ValriVio.Core.Models.Device
{
	[Preserve(AllMembers = true)]
	public static class OSInfoExtensions
    {
		public static bool IsAndroidLollipopOrNewer(this OSInfo info)
		{
			// The type check runs first, so Version is read only for the matching platform and
			// must be set there.
			return info.Type == OSType.Android && info.Version.Major >= 21;
		}

		public static bool Is_iOS11_OrNewer(this OSInfo info)
		{
			return info.Type == OSType.iOS && info.Version.Major >= 11;
		}
	}
}
