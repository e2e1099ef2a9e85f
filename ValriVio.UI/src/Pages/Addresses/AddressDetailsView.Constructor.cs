/*
 * Partial Xamarin.Forms view whose constructor only builds the XAML-compiled layout.
 */
using Xamarin.Forms.Xaml;

using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Pages.Addresses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class AddressDetailsView : ContentView
    {
        public AddressDetailsView()
        {
            // Must run first, because it creates the named child elements declared in the XAML.
            InitializeComponent();
        }
    }
}
