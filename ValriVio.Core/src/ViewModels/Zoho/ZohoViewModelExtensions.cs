/*
 * Lets any view model start or end a remote support session through the given adapter. If a
 * session is already alive, the user is only asked whether to end it. Otherwise a numeric session
 * key is requested in a loop until it is valid or the prompt is cancelled. The settings adapter
 * then turns that key into the start request.
 */
using Acr.UserDialogs;
using MvvmCross;
using ValriVio.Core.Adapters;
using ValriVio.Core.Adapters.Zoho;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ValriVio.Core.ViewModels.Zoho
{
	[Preserve(AllMembers = true)]
	public static class ZohoViewModelExtensions
	{
		public static async Task StartSupportSessionAsync(
			this ViewModelBase self,
			IZohoAssistAdapter zohoAssist,
			ISettingsAdapter settings)
		{
			if (zohoAssist.IsSessionAlive)
			{
				await EndCurrentSessionAsync(self, zohoAssist);
				return;
			}

			string sessionKey = null;

			do
			{
				var input = await self.Dialogs.PromptAsync(new PromptConfig
				{
					CancelText = self.Resources["ZohoAssistDialogSessionKeyButtonCancel"],
					InputType = InputType.Number,
					MaxLength = 10,
					Message = self.Resources["ZohoAssistDialogSessionKeyMessage"],
					OkText = self.Resources["ZohoAssistDialogSessionKeyButtonStart"],
					Placeholder = self.Resources["ZohoAssistDialogSessionKeyPlaceholder"],
					Title = self.Resources["ZohoAssistDialogSessionKeyTitle"]
				});

				if (!input.Ok)
				{
					return;
				}

				if (!ValidatedSessionKey(input.Text))
				{
					await self.Dialogs.AlertAsync(new AlertConfig
					{
						Title = self.Resources["ZohoAssistDialogInvalidKeyTitle"],
						Message = string.Format(
							self.Resources["ZohoAssistDialogInvalidKeyMessage"],
							input.Text),
						OkText = self.Resources["ZohoAssistDialogInvalidKeyButtonOk"]
					});

					// This jumps to the loop condition with sessionKey still null, so the prompt
					// is shown again.
					continue;
				}

				sessionKey = input.Text;
			} while (sessionKey is null);

			// Liveness is checked again because the loop awaited user input. If a session is alive
			// by now, ending it is offered instead of starting another.
			if (zohoAssist.IsSessionAlive)
			{
				await EndCurrentSessionAsync(self, zohoAssist);
				return;
			}

			await zohoAssist.StartSessionAsync(settings.CreateRequest(sessionKey));
		}

		private static async Task EndCurrentSessionAsync(this ViewModelBase self, IZohoAssistAdapter zohoAssist)
		{
			if (!zohoAssist.IsSessionAlive)
			{
				return;
			}

			var confirmEnd = await self.Dialogs.ConfirmAsync(new ConfirmConfig
			{
				Title = self.Resources["ZohoAssistDialogEndSessionTitle"],
				Message = self.Resources["ZohoAssistDialogEndSessionMessage"],
				OkText = self.Resources["ZohoAssistDialogEndSessionButtonFinish"],
				CancelText = self.Resources["ZohoAssistDialogEndSessionButtonDismiss"],
			});

			if (confirmEnd)
			{
				await zohoAssist.EndSessionAsync();
			}
		}

		/// <summary>
		/// Accepts a key of nine or more characters that are all digits. With the prompt's
		/// MaxLength of 10, that means 9 or 10 digits: "123456789" passes, while "12345678" and
		/// "1234 56789" fail. char.IsDigit also accepts non-ASCII decimal digits.
		/// </summary>
		private static bool ValidatedSessionKey(string key) =>
			key is not null
			&& key.Length >= 9
			&& key.All(c => char.IsDigit(c));
	}
}
