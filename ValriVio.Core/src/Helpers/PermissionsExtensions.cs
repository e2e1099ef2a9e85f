using System.Threading.Tasks;
using ValriVio.Core.Adapters;
using MvvmCross;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public static class PermissionsExtensions
	{
		/// <summary>
		/// Checks the camera permission and asks for it only when it is not granted yet. True when
		/// it ends up granted. The device info is not needed by this check.
		/// </summary>
		public static async Task<bool> RequestCameraPermissionAsync(this IPermissions self, IDeviceInfoAdapter deviceInfoAdapter)
		{
			var status = await self.CheckStatusAsync<Permissions.Camera>();

			if (status != PermissionStatus.Granted)
			{
				status = await self.RequestAsync<Permissions.Camera>();
			}

			return status == PermissionStatus.Granted;
		}
	}
}
