using DialogsPreference = ValriVio.Core.ViewModels.Dues.DialogsPreference;
using FutureOrderClaimsVM = ValriVio.Core.ViewModels.Dues.FutureOrderClaimsVM;
using FutureOrderEligibilityVM = ValriVio.Core.ViewModels.Dues.FutureOrderEligibilityVM;
using RenewalsVM = ValriVio.Core.ViewModels.Dues.RenewalsVM;
using ValuePair = Essential.Interfaces.Models.ValuePair;
using ValriVio.Core.Interfaces;
using ValriVio.Core.Models;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.Members;
using ValriVio.Core.ViewModels.Profile;
using ValriVio.UI.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ContentBaseClass = Essential.Interfaces.Models.ContentBaseClass;
using CountriesVM = ValriVio.Core.ViewModels.Addresses.CountriesVM;

namespace ValriVio.UI.Pages.Addresses
{
	/// <summary>
	/// A bilingual displayer for the details of the Address class
	/// </summary>
	/// <seealso cref="ContentView" />
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvvmCross.Preserve(AllMembers = true)]
	public partial class AddressDetailsView : ContentView
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="AddressDetailsView"/> class.
		/// </summary>
		public AddressDetailsView()
		{
			// Must run before the visibility lines: it creates saveButtonLabel and
			// deleteButtonLabel from the XAML, and those fields are null until it has run.
			InitializeComponent();

			// Hide buttons until permissions are checked
			this.saveButtonLabel.IsVisible = false;
			// Both labels start hidden for every new view; nothing in this constructor shows them
			// again, so they stay hidden until other code sets IsVisible.
			this.deleteButtonLabel.IsVisible = false;
		}

		#endregion
	}
}
