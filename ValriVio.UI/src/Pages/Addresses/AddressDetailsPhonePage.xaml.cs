/*
 * Code-behind for an MvvmCross Forms page bound to AddressDetailsViewModel. Its presentation
 * attribute places it in the master-detail Detail slot wrapped in a NavigationPage, and
 * InitializeComponent builds the compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross;
using MvvmCross.Forms.Views;
using MvvmCross.Forms.Presenters.Attributes;
using ValriVio.Core.ViewModels.Addresses;

namespace ValriVio.UI.Pages.Addresses
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail, Position = MasterDetailPosition.Detail, WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class AddressDetailsPhonePage : MvxContentPage<AddressDetailsViewModel>
    {
        public AddressDetailsPhonePage()
        {
            InitializeComponent();
        }
    }
}
