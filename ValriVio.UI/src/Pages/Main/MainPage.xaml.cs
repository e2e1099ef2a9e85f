/*
 * Reacts whenever the master-detail page swaps its Detail page. A NavigationPage detail gets one
 * black shadow effect. The flyout menu's selection is synced to the navigation page's current
 * page, and swipe gestures are switched on or off per page. The base OnPropertyChanged call raises
 * PropertyChanged, so the sync handler runs before the shadow is added.
 */
using System.Linq;
using ValriVio.Core.ViewModels.Main;
using ValriVio.UI.Effects;
using ValriVio.UI.Views;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail, NoHistory = true, WrapInNavigationPage = false, Position = MasterDetailPosition.Root)]
    [Preserve(AllMembers = true)]
    public partial class MainPage : MvxMasterDetailPage<MainViewModel>
    {
        public MainPage()
        {
            InitializeComponent();

            PropertyChanged += MainPage_PropertyChanged;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Detail))
            {
                TryAddShadow(Detail);
            }
        }

        private void TryAddShadow(Element element)
        {
            // Detail pages that are not NavigationPages get no shadow.
            if (element is NavigationPage p)
            {
                // The check stops a second shadow being stacked when the same NavigationPage is
                // set as Detail again.
                if (!p.Effects.Any(e => e is ShadowEffect))
                {
                    p.Effects.Add(new ShadowEffect()
                    {
                        Color = Color.Black,
                        Radius = 5
                    });
                }
            }
        }

        private void MainPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Detail")
            {
                // The cast requires the flyout's BindingContext to be a MainMenuViewModel; any
                // other type throws InvalidCastException.
                MainMenuViewModel flyoutViewModel = (MainMenuViewModel)Flyout.BindingContext;

                if (Detail is NavigationPage navigationPage)
                {
                    Page currentPage = navigationPage.CurrentPage;

                    if (currentPage != null)
                    {
                        // The current page's BindingContext must implement IMvxViewModel, or this
                        // cast throws; the flyout then highlights the item for the page now shown.
                        flyoutViewModel.UpdateSelectedPage((MvvmCross.ViewModels.IMvxViewModel)currentPage.BindingContext);

                        UpdateGestureStatus(currentPage);
                    }
                }
            }
        }

        private void UpdateGestureStatus(Page detail)
        {
            // On Android IsGestureEnabled is left untouched.
            if (Device.RuntimePlatform == Device.Android)
                return;

            // The attribute lookup uses the page's runtime type and includes inherited attributes,
            // so subclasses of a marked page also block the swipe.
            foreach (var attribute in System.Attribute.GetCustomAttributes(detail.GetType()))
            {
                if (attribute is PreventMasterDetailPageGestureAttribute)
                {
                    IsGestureEnabled = false;
                    return;
                }
            }

            // Re-enabling here stops a previous page's disabled gesture from carrying over to an
            // unmarked page.
            IsGestureEnabled = true;
        }   
    }
}
