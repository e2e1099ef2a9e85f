/*
 * Shows one address's details, with a static map image of the address above them and a switch
 * between the details tab and the documents tab. The constructor resolves the map URI builder and
 * attaches the row templates. Each new binding context subscribes this view to that view model's
 * property changes. The map is rebuilt through InvalidateMapUri when the view model's Details
 * change, when the scroll view's width changes, or when a new context arrives.
 */
using System.Linq;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using ValriVio.Core.Helpers;
using ValriVio.Core.ViewModels.Addresses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class AddressDetailsView : ContentView
    {
        /// <summary>
        /// Created on the first read of SwitchTabCommand and reused after that.
        /// </summary>
        private ICommand _switchTabCommand;

        /// <summary>
        /// Width used for the last map request, so size events that leave the width unchanged don't
        /// rebuild the map.
        /// </summary>
        private double _lastDetailsWidth;

        /// <summary>
        /// A single builder for this view; every redraw overwrites its settings before it reads
        /// Uri.
        /// </summary>
        private readonly GoogleStaticMapUriBuilder _googleMapUriBuilder;

        private AddressDetailsViewModel ViewModel { get; set; }

        public bool IsDocumentsTab
        {
            get { return (bool)GetValue(IsDocumentsTabProperty); }
            set { SetValue(IsDocumentsTabProperty, value); }
        }

        /// <summary>
        /// Each execution flips IsDocumentsTab between the details tab and the documents tab.
        /// </summary>
        public ICommand SwitchTabCommand => _switchTabCommand ?? (_switchTabCommand = new MvxCommand(() =>
        {
            IsDocumentsTab = !IsDocumentsTab;
        }));
        
        public AddressDetailsView()
        {
            InitializeComponent();
            _googleMapUriBuilder = Mvx.IoCProvider.Resolve<GoogleStaticMapUriBuilder>();

            // XAML cannot call the template factories, so the row templates are set here.
            BindableLayout.SetItemTemplate(detailsLayout, CreateDetailItemTemplate());
            BindableLayout.SetItemTemplate(mainContactsLayout, new DataTemplate(CreateMainContactView));
            BindableLayout.SetItemTemplate(personsLayout, CreatePersonItemTemplate());
            BindableLayout.SetItemTemplate(projectsLayout, new DataTemplate(
                new ProjectItemTemplateFactory { parentValues = new object[] { this } }.LoadDataTemplate));
        }
        
        /// <summary>
        /// Detaches from the previous view model first, so an old address can no longer redraw this
        /// map. The map is also hidden and cleared before it is drawn for the new details, so the previous
        /// address's image never shows under the new one.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= Handle_ViewModelPropertyChanged;
                ViewModel = null;
            }

            if (BindingContext != null)
            {
                // A binding context of any other type throws InvalidCastException here.
                ViewModel = (AddressDetailsViewModel)BindingContext;
                
                ViewModel.PropertyChanged += Handle_ViewModelPropertyChanged;
                
                cachedImageAddress.IsVisible = false;
                cachedImageAddress.Source = null;
                // Before the first layout the width is not positive, so this returns early;
                // OnDetailsContainerSizeChanged draws the map once a width is known.
                InvalidateMapUri();
            }
            base.OnBindingContextChanged();
        }
        
        private void Handle_ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // New Details may hold a different address, so the map is rebuilt.
            if (e.PropertyName == nameof(ViewModel.Details))
            {
                InvalidateMapUri();
            }
            else if (e.PropertyName == nameof(ViewModel.DocumentsBrowserViewModel) &&
                ViewModel.DocumentsBrowserViewModel == null)
            {
                // With no documents view model left, the view returns to the details tab.
                IsDocumentsTab = false;
            }
        }
        
        private void OnDetailsContainerSizeChanged(object sender, System.EventArgs e)
        {
            // Before layout the width is zero or negative, so there is no map width to request
            // yet.
            if (scrollViewDetails.Width <= 0)
            {
                return;
            }

            // A change in height alone doesn't alter the map width, so the current image stays.
            if (_lastDetailsWidth == scrollViewDetails.Width)
            {
                return;
            }
            
            _lastDetailsWidth = scrollViewDetails.Width;
            InvalidateMapUri();
        }
        
        private void InvalidateMapUri()
        {
            // The first Address-type item supplies the location; if there is no such item or its
            // Value is null, the map is hidden.
            var locationItem = ViewModel?.Details
                ?.FirstOrDefault(next => next.Type == AddressDetailItemType.Address);
            if (locationItem?.Value == null)
            {
                cachedImageAddress.IsVisible = false;
                return;
            }
            
            // The map spans the scroll view minus its side margins; for example, a width of 400
            // with left and right margins of 16 gives 368, and the cast drops any fraction.
            var mapWidth = (int)(scrollViewDetails.Width - ((Thickness) Resources["ScrollViewMargins"]).HorizontalThickness);
            var mapHeight = (int)cachedImageAddress.HeightRequest;
            // With no usable size, the image is left as it was.
            if (mapWidth <= 0 || mapHeight <= 0) return;
            
            _googleMapUriBuilder.Size = new System.Drawing.Size(mapWidth, mapHeight);
            _googleMapUriBuilder.Center = new GoogleStaticMapUriBuilder.Location(locationItem.Value);
            _googleMapUriBuilder.Zoom = 16;
            _googleMapUriBuilder.Scale = 2;
            _googleMapUriBuilder.ImageFormat = "JPG";
            // The map labels follow the view model's culture, for example "de" for German.
            _googleMapUriBuilder.Language = ViewModel.CultureInfo.TwoLetterISOLanguageName;
            _googleMapUriBuilder.Markers = new GoogleStaticMapUriBuilder.Marker[]
            {
                new GoogleStaticMapUriBuilder.Marker { Color = ViewModel.InitialsBackgroundColor.Get24BitRepresentation(),
                    Label = ViewModel.FirstLetter.FirstOrDefault(), Location = new GoogleStaticMapUriBuilder.Location(locationItem.Value) }
            };
            
            // Uri is read only after every setting above is in place for this address.
            cachedImageAddress.Source = _googleMapUriBuilder.Uri;
            cachedImageAddress.IsVisible = true;
        }
    }
}
