/*
 * Presents one labelled entry of an address's details and, by its type, an action that opens it.
 * Prepare copies the InData values and falls back to Value when no separate ActionValue is given.
 * It then picks the action: phone, email, website or map address, or none for Other and unlisted
 * types. Both the action and the clipboard copy read ActionValue, so Prepare must run before
 * either command executes.
 */
using System;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Base;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Localization;

namespace ValriVio.Core.ViewModels.Addresses
{
	[Preserve(AllMembers = true)]
	public class AddressDetailItemViewModel
		: ViewModelBase<AddressDetailItemViewModel.InData>
	{
		#region Variables
		/// <summary>
		/// Only the open-action methods use this; the clipboard adapter is not stored and is
		/// captured by the copy command's lambda instead.
		/// </summary>
		private readonly ISharingAdapter _sharingAdapter;
		#endregion Variables

		#region Properties
		public string Title { get; private set; }
		public string Value { get; private set; }
		public string ActionValue { get; private set; }
		public AddressDetailItemType Type { get; private set; }

		public ICommand ActionCommand { get; private set; }
		/// <summary>
		/// It is false for Other and unlisted types, because Prepare leaves ActionCommand null for
		/// them; it is also false before Prepare runs.
		/// </summary>
		public bool IsActionable => ActionCommand != null;

		public ICommand CopyToClipboardCommand { get; private set; }
		#endregion Properties

		#region Domain classes
		/// <summary>
		/// Title and value must be non-null; actionValue may be omitted when the shown text is also
		/// what the action should use.
		/// </summary>
		public class InData
		{
			public string Title { get; }
			public AddressDetailItemType Type { get; }

			public string Value { get; }
			public string ActionValue { get; }

			public InData(string title, AddressDetailItemType type, string value, string actionValue = null)
			{
				Title = title ?? throw new ArgumentNullException(nameof(title));
				Type = type;

				Value = value ?? throw new ArgumentNullException(nameof(value));
				ActionValue = actionValue;
			}
		}

		#endregion Domain classes

		/// <summary>
		/// The fourth base argument, which is the navigation service slot in
		/// SyncfusionPdfViewModel's base call, is passed as null here.
		/// </summary>
		public AddressDetailItemViewModel(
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

				null,
				loggerFactory)
		{
			// Setup dependency injections
			_sharingAdapter = sharingAdapter;

			// Setup commands
			CopyToClipboardCommand = new MvxCommand(() =>
			{
				// The copied text and the toast both use ActionValue, not the displayed Value, so
				// a formatted Value can still copy its raw action form.
				clipboardAdapter.CopyToClipboard(ActionValue);
				Dialogs.Toast(string.Format(Resources[nameof(AppStrings.AddressesPageToastCopiedToClipboard)], ActionValue));
			});
		}

		public override void Prepare(InData parameter)
		{
			Title = parameter.Title;
			Value = parameter.Value;
			// For example, InData("Phone", Phone, "0123 456") with no actionValue gives
			// ActionValue "0123 456".
			ActionValue = parameter.ActionValue ?? Value;
			Type = parameter.Type;

			switch (parameter.Type)
			{
				case AddressDetailItemType.Phone:
				// MainPhone shares the phone action, so both types dial ActionValue.
				case AddressDetailItemType.MainPhone:
					ActionCommand = new MvxCommand(OpenPhone);
					break;
				case AddressDetailItemType.Email:
					ActionCommand = new MvxCommand(OpenEmail);
					break;
				case AddressDetailItemType.Website:
					ActionCommand = new MvxCommand(OpenUrl);
					break;
				case AddressDetailItemType.Address:
					ActionCommand = new MvxCommand(OpenAddress);
					break;
				case AddressDetailItemType.Other:
				default:
					ActionCommand = null;
					break;
			}
		}

		private void OpenPhone()
		{
			try
			{
				_sharingAdapter.OpenPhoneNumberAsync(ActionValue);
			}
			catch (Exception e)
			{
				Log.LogError(e, "Cannot open phone number");
			}
		}

		private void OpenEmail()
		{
			try
			{
				// ActionValue is the first SharingDataModel argument and the other four are null;
				// the returned task is discarded.
				_ = _sharingAdapter.ShareEmail(new SharingDataModel(ActionValue, null, null, null, null));
			}
			catch (Exception e)
			{
				Log.LogError(e, "Cannot open email");
			}
		}

		private void OpenUrl()
		{
			try
			{
				if (Uri.IsWellFormedUriString(ActionValue, UriKind.Absolute))
				{
					_sharingAdapter.OpenUrlAsync(ActionValue);
				}
				else if (Uri.IsWellFormedUriString("http://" + ActionValue, UriKind.Absolute))
				{
					_sharingAdapter.OpenUrlAsync("http://" + ActionValue);
				}
				else
				{
					// Text that fails both checks is logged and nothing opens.
					Log.LogWarning("URL is invalid: {0}", ActionValue);
				}
			}
			catch (Exception e)
			{
				Log.LogError(e, "Cannot open URL");
			}
		}

		private void OpenAddress()
		{
			try
			{
				_sharingAdapter.OpenAddressAsync(ActionValue);
			}
			catch (Exception e)
			{
				Log.LogError(e, "Cannot open address");
			}
		}
	}
}
