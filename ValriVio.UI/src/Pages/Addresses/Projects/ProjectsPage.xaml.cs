/*
 * Shows the projects list with a details area, presented as the detail side of a master-detail
 * page inside a navigation page. Once the view model is set, and again whenever its
 * DetailsViewModel changes, the page updates the details presentation. On tablets it toggles an
 * inline details view against a placeholder. On phones it pushes the details as a separate page,
 * and it clears the list selection on return.
 */
using ValriVio.Core.ViewModels.Addresses.Projects;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Projects
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail, WrapInNavigationPage = true, NoHistory = true)]
    [Preserve(AllMembers = true)]
    public partial class ProjectsPage : MvxContentPage<ProjectsViewModel>
    {
        public ProjectsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Visibility is applied once before subscribing, so a DetailsViewModel already present at
        /// binding time is handled without waiting for a change event.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            InvalidateDetailsViewVisibility();

            ViewModel.PropertyChanged += Handle_ViewModelPropertyChanged;
        }

        private double _lastWidth;
        private double _lastHeight;

        /// <summary>
        /// Every path still calls base; the fields only record the last positive size, so zero-size
        /// passes leave them unchanged.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // Ignore measurements with nonsensical dimensions, which occurs often when transitions are disabled
            if (width <= 0 || height <= 0)
            {
                base.OnSizeAllocated(width, height);
                return;
            }

            // Rather stop sizing early here to avoid a lot of unnecessary redundant calculations
            if (_lastWidth == width && _lastHeight == height)
            {
                base.OnSizeAllocated(width, height);
                return;
            }

            _lastWidth = width;
            _lastHeight = height;

            base.OnSizeAllocated(width, height);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // clear selection on return to page from details on phone layout
            if ((Device.Idiom == TargetIdiom.Phone) && (ViewModel.DetailsViewModel != null) && (ViewModel.ListViewModel.SelectedItem != null))
            {
                ViewModel.ListViewModel.SelectedItem = null;
            }
		}

		void Handle_ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only DetailsViewModel changes matter; other property names are ignored.
            switch (e.PropertyName)
            {
                case nameof(ProjectsViewModel.DetailsViewModel):
                    InvalidateDetailsViewVisibility();
                    break;
			}
		}

		void InvalidateDetailsViewVisibility()
		{
            // Exactly one of view and placeholder is visible on tablets; other idioms change
            // nothing.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                tabletDetailsView.IsVisible = ViewModel?.DetailsViewModel != null;
                tabletDetailsPlaceholder.IsVisible = ViewModel?.DetailsViewModel == null;
            }
            else if (Device.Idiom == TargetIdiom.Phone)
            {
                // A null or differently typed DetailsViewModel causes no navigation.
                if (ViewModel?.DetailsViewModel is ProjectDetailsViewModel projectDetailsViewModel)
                    MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate(projectDetailsViewModel);
            }
		}
    }
}
