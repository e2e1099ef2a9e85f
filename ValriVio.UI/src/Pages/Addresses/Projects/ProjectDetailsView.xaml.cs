/*
 * Shows a project's details in a Xamarin.Forms view, with a toggle between the details and
 * documents tabs and a static map image of the project's address. When the binding context
 * changes, the view moves its property-change subscription to the new view model and rebuilds the
 * map. It also rebuilds the map when the view model's Details change or when the details scroll
 * view changes width. When DocumentsBrowserViewModel becomes null, the view returns to the details
 * tab. One resolved map URI builder is reused and overwritten on each rebuild.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ValriVio.Core.Helpers;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.Addresses.Projects;
using MvvmCross;
using MvvmCross.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Projects
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class ProjectDetailsView : ContentView
    {
        private ICommand _switchTabCommand;
        /// <summary>
        /// Width that the map was last sized for, so size events that leave the width unchanged
        /// cost nothing.
        /// </summary>
        private double _lastDetailsWidth;

        private readonly GoogleStaticMapUriBuilder _googleMapUriBuilder;

        private ProjectDetailsViewModel ViewModel { get; set; }

        /// <summary>
        /// Backed by a bindable property, so the XAML can bind to it and SwitchTabCommand can flip
        /// it.
        /// </summary>
        public bool IsDocumentsTab
        {
            get => (bool) GetValue(IsDocumentsTabProperty);
            set => SetValue(IsDocumentsTabProperty, value);
        }

        public ICommand SwitchTabCommand => _switchTabCommand ?? (
            _switchTabCommand = new MvxCommand(() => IsDocumentsTab = !IsDocumentsTab));

        public ProjectDetailsView()
        {
            InitializeComponent();
            _googleMapUriBuilder = Mvx.IoCProvider.Resolve<GoogleStaticMapUriBuilder>();
        }

        protected override void OnBindingContextChanged()
        {
            // The handler is taken off the old view model first, so the old one no longer drives
            // this view.
            if (this.ViewModel != null)
            {
                this.ViewModel.PropertyChanged -= Handle_ViewModelPropertyChanged;
                this.ViewModel = null;
            }

            if (this.BindingContext != null)
            {
                // The cast throws InvalidCastException unless the binding context is a
                // ProjectDetailsViewModel.
                this.ViewModel = (ProjectDetailsViewModel) this.BindingContext;
                this.ViewModel.PropertyChanged += Handle_ViewModelPropertyChanged;
                InvalidateMapUri();
            }
            
            base.OnBindingContextChanged();
        }

        private void Handle_ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(ProjectDetailsViewModel.Details))
            {
                InvalidateMapUri();
            }
            else if(e.PropertyName == nameof(ProjectDetailsViewModel.DocumentsBrowserViewModel)
                && this.ViewModel.DocumentsBrowserViewModel == null)
            {
                IsDocumentsTab = false;
            }
        }

        private void OnDetailsContainerSizeChanged(object sender, EventArgs e)
        {
            // Width is 0 or below before layout, when no usable map size exists.
            if(scrollViewDetails.Width <= 0d)
            {
                return;
            }

            // Only width feeds the map size, so height-only changes are skipped.
            if(_lastDetailsWidth == scrollViewDetails.Width)
            {
                return;
            }

            _lastDetailsWidth = scrollViewDetails.Width;
            InvalidateMapUri();
        }

        private void InvalidateMapUri()
        {
            var geoDetail = this.ViewModel.Details?.FirstOrDefault(
                next => next.Type == AddressDetailItemType.Address
            );

            // Without an address the map is hidden. A rebuild that fails later keeps the
            // previous map and its visibility.
            if (geoDetail == null || geoDetail.Value == null)
            {
                cachedImageAddress.IsVisible = false;
                return;
            }

            // For example, a 400-wide scroll view with 16 margin on each side gives 400 - 32 =
            // 368.
            var staticMapWidth = (int) (scrollViewDetails.Width
                - ((Thickness) this.Resources["ScrollViewMargins"]).HorizontalThickness);

            // An unset HeightRequest (-1 by default) lands here as -1 and stops the rebuild.
            var staticMapHeight = (int) cachedImageAddress.HeightRequest;

            if (staticMapWidth <= 0 || staticMapHeight <= 0)
            {
                return;
            }

            // Every builder property is assigned on each call, so nothing from an earlier address
            // carries over.
            _googleMapUriBuilder.Size = new System.Drawing.Size(staticMapWidth, staticMapHeight);

            _googleMapUriBuilder.Center = new GoogleStaticMapUriBuilder.Location(geoDetail.Value);
            _googleMapUriBuilder.Zoom = 16;
            // Scale 2 asks for an image at double pixel density for the same layout size.
            _googleMapUriBuilder.Scale = 2;
            _googleMapUriBuilder.ImageFormat = "JPG";
            // For example, a German culture gives "de".
            _googleMapUriBuilder.Language = this.ViewModel.CultureInfo.TwoLetterISOLanguageName;
            _googleMapUriBuilder.Markers = new[] {
                new GoogleStaticMapUriBuilder.Marker
                {
                    Color = this.ViewModel.InitialsBackgroundColor.Get24BitRepresentation(),
                    Label = this.ViewModel.FirstLetter.FirstOrDefault(),
                    Location = new GoogleStaticMapUriBuilder.Location(geoDetail.Value)
                }
            };

            cachedImageAddress.Source = _googleMapUriBuilder.Uri;
            cachedImageAddress.IsVisible = true;
        }
    }
}
