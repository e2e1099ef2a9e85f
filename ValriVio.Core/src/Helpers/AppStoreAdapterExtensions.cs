/*
 * Shortcuts that ask the app store adapter whether Word or Excel is available, each by its
 * StoreApp value.
 */
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Enums;
using MvvmCross;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public static class AppStoreAdapterExtensions
	{
		public static bool HasWordInstalled(this IAppStoreAdapter self)
			=> self.IsAppAvailable(StoreApp.Word);

		public static bool HasExcelInstalled(this IAppStoreAdapter self)
			=> self.IsAppAvailable(StoreApp.Excel);
	}
}
