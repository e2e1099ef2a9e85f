/*
 * Stores the object that hosts this address list view and passes the same reference on to the
 * filter popup, so both hold one parent.
 */
namespace ValriVio.UI.Pages.Addresses
{
    using MvvmCross;
    using MvvmCross.Views;
    using ValriVio.Core.DAL.ResultSets;
    using ValriVio.Core.Mobile.ViewModel;
    using ValriVio.Core.Network.CRM;
    using ValriVio.UI.Controls.Telerik;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvvmCross.Preserve(AllMembers = true)]
    public partial class AddressesListView : ContentView
    {
        // Get the parent page to pass the listview events
        public object? _parentView;
        public object? ParentView
        {
            get => _parentView; set
            {

                _parentView = value;

                // When filterPopup is null the value is kept only in the field, and the popup does
                // not get it.
                if (filterPopup != null)
                    filterPopup.ParentView = value;

            }
        }

        public AddressesListView()
        {
            InitializeComponent();
        }

    }
}
