/*
 * Shows an initials badge in place of a picture until the cached image reports a successful load,
 * and then swaps the two. The view tracks its binding context as an IDetailsHeaderViewModel and
 * listens to its property changes. A new PictureBase64 value hides the picture again until the
 * next load succeeds. Tab state, the tab-switch command and the mode are exposed as one-way
 * bindable properties.
 */
using FFImageLoading.Forms;
using MvvmCross;
using ValriVio.Core.ViewModels.Addresses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class DetailsHeaderView : ContentView
    {
        public static readonly BindableProperty IsDocumentsTabProperty = BindableProperty.Create(nameof(IsDocumentsTab), typeof(bool), typeof(DetailsHeaderView),
            defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty SwitchTabCommandProperty = BindableProperty.Create(nameof(SwitchTabCommand), typeof(System.Windows.Input.ICommand), typeof(DetailsHeaderView),
            defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Mode defaults to DetailsHeaderViewMode.Addresses when nothing is bound.
        /// </summary>
        public static readonly BindableProperty ModeProperty = BindableProperty.Create(nameof(Mode), typeof(DetailsHeaderViewMode), typeof(DetailsHeaderView), DetailsHeaderViewMode.Addresses, BindingMode.OneWay);

        /// <summary>
        /// Keeps the subscribed view model so its handler can be detached on the next binding
        /// context change.
        /// </summary>
        IDetailsHeaderViewModel ViewModel { get; set; }
        public bool IsDocumentsTab
        {
            get => (bool)GetValue(IsDocumentsTabProperty);
            set => SetValue(IsDocumentsTabProperty, value);
        }
        public System.Windows.Input.ICommand SwitchTabCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(SwitchTabCommandProperty);
            set => SetValue(SwitchTabCommandProperty, value);
        }
        public DetailsHeaderViewMode Mode
        {
            get => (DetailsHeaderViewMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
        public DetailsHeaderView()
        {
            InitializeComponent();
        }
        protected override void OnBindingContextChanged()
        {
            // Detaching first stops the previous view model from toggling visibility and avoids
            // subscribing twice.
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= Handle_ViewModelPropertyChanged;
                ViewModel = null;
            }

            if (BindingContext != null)
            {
                // The cast throws if the binding context does not implement
                // IDetailsHeaderViewModel.
                ViewModel = (IDetailsHeaderViewModel)BindingContext;
                ViewModel.PropertyChanged += Handle_ViewModelPropertyChanged;

                radBorderInitials.IsVisible = true;
                cachedImagePicture.IsVisible = false;
            }

            base.OnBindingContextChanged();
        }

        void Handle_ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // New picture data hides the old image until the new one reports a successful load.
            if (e.PropertyName == nameof(IDetailsHeaderViewModel.PictureBase64))
            {
                radBorderInitials.IsVisible = true;
                cachedImagePicture.IsVisible = false;
            }
        }

        void Handle_ImageLoadedSuccessfully(object sender, CachedImageEvents.SuccessEventArgs args)
        {
            // The visibility swap is queued on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                cachedImagePicture.IsVisible = true;
                radBorderInitials.IsVisible = false;
            });
        }
    }
}
