using System;
using MvvmCross;

namespace ValriVio.Core.Models.Device
{
	/// <summary>
	/// A container class containing OS information about the running build.
	/// </summary>
	[Preserve(AllMembers = true)]
	public sealed class OSInfo
    {
		/// <summary>
		/// VersionName must not be null, but Version may be null.
		/// </summary>
		public OSType Type { get; }
		public string VersionName { get; }
		public Version Version { get; }

		/// <summary>
		/// Only versionName is checked. A null version is stored as it is.
		/// </summary>
		public OSInfo(OSType osType, string versionName, Version version)
		{
			Type = osType;
			VersionName = versionName ?? throw new ArgumentNullException(nameof(versionName));
			Version = version;
		}
	}
}
