/*
 * Builds the display fields for one main-contact entry from an AddressHauptkontaktModel. Prepare
 * rejects a null model and keeps it in Model. It derives the name and address text, the
 * character-group letter, and an initials badge color from the displayed name. The text color for
 * the badge is a contrast color computed from that background.
 */
using System;
using System.Drawing;
using MvvmCross;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Models.API.Addresses;

namespace ValriVio.Core.ViewModels.Addresses
{
	[Preserve(AllMembers = true)]
	public class AddressDetailMainContactViewModel : ViewModelBase<AddressHauptkontaktModel>
	{
		#region Properties
		public AddressHauptkontaktModel Model { get; private set; }
		public string Name { get; set; }
		public string Address { get; set; }

		public string FirstLetter { get; private set; }
		public Color InitialsBackgroundColor { get; private set; }
		public Color InitialsColor { get; private set; }
		#endregion Properties

		public AddressDetailMainContactViewModel(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter
		)
			: base(
				localeAdapter,
				deviceInfoAdapter
			)
		{
		}

		public override void Prepare(AddressHauptkontaktModel parameter)
		{
			Model = parameter ?? throw new ArgumentNullException(nameof(parameter));

			Name = parameter.GetName();
			Address = parameter.GetAddress();

			// The character group is turned into a one-character string for the initials badge.
			FirstLetter = parameter.GetCharacterGroup().ToString();
			InitialsBackgroundColor = parameter.GetDisplayedName().GetUniqueColor();
			// This depends on the line above, so the background must be set first.
			InitialsColor = InitialsBackgroundColor.GetContrastColor();
		}
	}
}
