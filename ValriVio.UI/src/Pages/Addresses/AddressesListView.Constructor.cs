/*
 * Constructs a Xamarin.Forms content view whose contents are declared in compiled XAML.
 */
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class AddressesListView : ContentView
    {
        /// <summary>
        /// InitializeComponent builds the XAML-declared elements; skipping it leaves the view
        /// empty.
        /// </summary>
        public AddressesListView() => InitializeComponent();
    }
}
