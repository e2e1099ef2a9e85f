using Microsoft.Extensions.Logging;
using MvvmCross;
using ValriVio.Core.Adapters;

namespace ValriVio.Core.ViewModels.Addresses.Projects
{
	/// <summary>
	/// One row of a project's own details, such as its number, status or address. It behaves
	/// like an address detail row: phone, e-mail, web and address values act when tapped.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class ProjectDetailItemViewModel : AddressDetailItemViewModel
	{
		public ProjectDetailItemViewModel(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IExtendedUserDialogs dialogs,

			IClipboardAdapter clipboardAdapter,
			ISharingAdapter sharingAdapter,

			ILoggerFactory loggerFactory)

			: base(
				localeAdapter,
				deviceInfoAdapter,
				dialogs,

				clipboardAdapter,
				sharingAdapter,

				loggerFactory)
		{
		}
	}
}
