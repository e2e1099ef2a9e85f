using System;
using Acr.UserDialogs;
using MvvmCross;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public static class UserDialogsExtensions
	{
		/// <summary>
		/// Shows an error as a toast that stays longer than a plain message.
		/// </summary>
		public static IDisposable ErrorToast(this IUserDialogs self, string message)
			=> self.Toast(new ToastConfig(message)
			{
				Duration = TimeSpan.FromSeconds(4)
			});
	}
}
