using System.Collections.Generic;
using System.Linq;
using ValriVio.Core.Adapters;
using MvvmCross;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public static class ConnectivityExtensions
	{
		/// <summary>
		/// Gets a value indicating if the device's network is reporting being connected to a
		/// local area network and internet.
		/// </summary>
		/// <returns><c>true</c>, if connected was ised, <c>false</c> otherwise.</returns>
		/// <param name="self">Self.</param>
		public static bool IsConnected(this IConnectivity self)
		{
			// A null connectivity service counts as offline, so callers need no null check.
			if (self == null)
			{
				return false;
			}

            IEnumerable<ConnectionProfile> profiles = self.ConnectionProfiles;

            if (profiles == null)
			{
				return false;
			}

            // Any profile counts as connected here, including Bluetooth or cellular.
            return profiles.Any();
		}

		/// <summary>
		/// Gets a value indicating if the device's network is connected over connections types
		/// that should be considered for data synchronization.
		/// </summary>
		/// <returns><c>true</c>, if network allowed was ised, <c>false</c> otherwise.</returns>
		/// <param name="self">Self.</param>
		public static bool IsNetworkAllowedForSync(this IConnectivity self, ISettingsAdapter settingsAdapter)
		{
			if (!self.IsConnected())
			{
				return false;
			}

			// With Wi-Fi-only sync on, only WiFi or Ethernet profiles qualify. A cellular-only
			// connection then blocks sync.
			if (settingsAdapter.IsOfflineSyncOnWifiOnly)
			{
				if (!self.ConnectionProfiles.Any(
					next => next == ConnectionProfile.WiFi || next == ConnectionProfile.Ethernet))
				{
					return false;
				}
			}

            return true;
		}
	}
}
