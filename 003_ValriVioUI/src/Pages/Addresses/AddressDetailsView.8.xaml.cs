using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class AddressDetailsView : ContentView
    {
    }
}
