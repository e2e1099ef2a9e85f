/*
 * Code-behind for the payments schedule view; its layout and bindings come from the compiled XAML.
 */
using MvvmCross.Forms.Views;
using ValriVio.Core.ViewModels.Addresses.Documents;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Forms.Xaml.Diagnostics;
using Xamarin.Forms.Xaml.Diagnostics;

namespace ValriVio.UI.Pages.Addresses.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressesDocumentsPaymentsSchedule : MvxContentView<AddressesDocumentsPaymentsScheduleViewModel>
    {
        /// <summary>
        /// Loads the XAML-defined content; named elements are usable only after this call.
        /// </summary>
        public AddressesDocumentsPaymentsSchedule()
        {
            InitializeComponent();
        }
    }
}
