using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ValriVio.Core.ViewModels.Addresses;
using ValriVio.UI.Views;
using MvvmCross;
using MvvmCross.Navigation;

namespace ValriVio.UI.Pages.Addresses
{
    /// <summary>
    /// Page that displays a list of Addresses as well as the selected Address.
    /// </summary>
    /// <seealso cref="MvxContentPage&lt;AddressesViewModel&gt;" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail, Position = MasterDetailPosition.Detail, NoHistory = true, WrapInNavigationPage = true)]
    [Preserve(AllMembers = true)]
    public partial class AddressesPage : MvxContentPage<AddressesViewModel>
    {
        // Cache last size
        double _lastWidth;
        double _lastHeight;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddressesPage"/> class.
        /// </summary>
        public AddressesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the ViewModel is set.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Runs once on ViewModelSet so the tablet placeholder is correct before any property
            // change arrives. On a phone, a DetailsViewModel that is already set navigates
            // straight away.
            InvalidateDetailsViewVisibility();

            // The subscription starts after the first visibility pass, so the initial state is set
            // here and each later DetailsViewModel change goes through the handler.
            ViewModel.PropertyChanged += Handle_ViewModelPropertyChanged;
        }

        /// <summary>
        /// Called when the Page is appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            //if we are in phone mode and the detail view is not null and the the list view selected item is not null
            if (Device.Idiom == TargetIdiom.Phone && ViewModel.DetailsViewModel != null && ViewModel.ListViewModel.SelectedItem != null)
            {
                //set selected item to null. If we do not do this then it will not catch the next detail view selectiion event
                ViewModel.ListViewModel.SelectedItem = null;
            }
        }


        /// <summary>
        /// Called when the a a Page's view size is allocated.
        /// </summary>
        /// <param name="width">The Page's width.</param>
        /// <param name="height">The Page's height.</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            // Zero or negative sizes are ignored so the cached size only ever holds a real layout.
            if (width > 0 && height > 0)
            {
                if (_lastWidth != width || _lastHeight != height)
                {
                    _lastWidth = width;
                    _lastHeight = height;
                }
            }

            base.OnSizeAllocated(width, height);
        }

        void Handle_ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only DetailsViewModel changes affect which view shows. The name is matched as a
            // literal string, so renaming the property stops these updates.
            if (e.PropertyName == "DetailsViewModel")
            {
                InvalidateDetailsViewVisibility();
            }
        }

        /// <summary>
        /// Tablets toggle the side-by-side details view and its placeholder so exactly one of them
        /// shows in the right-hand column. Phones have no details column, so a non-null
        /// DetailsViewModel is opened as its own screen instead. Any other idiom does nothing.
        /// </summary>
        void InvalidateDetailsViewVisibility()
        {
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                tabletDetailsView.IsVisible = ViewModel.DetailsViewModel != null;
                tabletDetailsPlaceholder.IsVisible = ViewModel.DetailsViewModel == null;
            }
            else if (Device.Idiom == TargetIdiom.Phone)
            {
                var details = this.ViewModel.DetailsViewModel;
                if (details != null)
                {
                    Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate(details);
                }
            }
        }
    }
}
