/*
 * Xamarin.Forms content view built from compiled XAML, reading its binding context as an address
 * documents browser view model.
 */
using ValriVio.Core.ViewModels.Addresses.Documents;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Documents {
	[Preserve(AllMembers = true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddressesBrowserNavigationChainView : ContentView {
		/// <summary>
		/// Returns null while no binding context is set, and throws an invalid cast exception if
		/// the context is another type.
		/// </summary>
		AddressDocumentsBrowserViewModel ViewModel => (AddressDocumentsBrowserViewModel)base.BindingContext;

		public AddressesBrowserNavigationChainView () {
			InitializeComponent ();
		}
	}
}
