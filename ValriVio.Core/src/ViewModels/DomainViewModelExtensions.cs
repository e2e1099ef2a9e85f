using Acr.UserDialogs;
using MvvmCross;
using ValriVio.Core.Helpers;
using ValriVio.Core.Services.UserAuth;
using System.Linq;
using System.Threading.Tasks;

namespace ValriVio.Core.ViewModels
{
	[Preserve(AllMembers = true)]
	public static class DomainViewModelExtensions
	{
		/// <summary>
		/// Lets the user pick a domain from an action sheet and applies it through the service, as
		/// the settings screen does. Returns the new domain, or null when the pick was cancelled or
		/// failed; a failure is shown as an error toast.
		/// </summary>
		public static async Task<string> UpdateDomainAsync(
			this ViewModelBase self,
			IUserAuthService userAuthService)
		{
			var (selectedDomain, errorMessage) = await userAuthService.UpdateDomainAsync(async domains =>
			{
				var result = await self.Dialogs.ActionSheetAsync(
					title: self.Resources["SettingsPageTitlePickDomain"],
					cancel: self.Resources["SettingsPageButtonCancel"],
					destructive: null,
					cancelToken: null,
					buttons: domains.ToArray());

				// The cancel button text stands for "nothing chosen", which the service expects as
				// null.
				return result == self.Resources["SettingsPageButtonCancel"] ? null : result;
			});

			if (string.IsNullOrEmpty(selectedDomain) && !string.IsNullOrEmpty(errorMessage))
			{
				self.Dialogs.ErrorToast(string.Format(self.Resources["SettingsPageErrorCannotUpdateDomain"], errorMessage));
			}

			return selectedDomain;
		}
	}
}
