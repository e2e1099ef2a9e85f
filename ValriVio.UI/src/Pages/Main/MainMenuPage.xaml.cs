/*
 * Serves as the menu side of a master-detail layout. Picking a list row makes the view model
 * activate that item and closes the flyout, and each app resume refreshes the menu through a view
 * model command. On iOS, it recolors the page and the list from application resources whenever a
 * size is allocated.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ValriVio.Core.ViewModels.Main;
using ValriVio.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Main
{
    [MvxMasterDetailPagePresentation(WrapInNavigationPage = false, Position = MasterDetailPosition.Master)]
    [XamlCompilation (XamlCompilationOptions.Compile)]
    [global::MvvmCross.Preserve (AllMembers = true)]
    public partial class MainMenuPage : MvxContentPage<MainMenuViewModel>, IAppLifecycleObserver
    {
        public MainMenuPage()
        {
            InitializeComponent();
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            object selectedItem = e.SelectedItem;
            ((ListView)sender).SelectedItem = null;
            if (selectedItem is MainMenuItemViewModel menuItem)
            {
                this.ViewModel.ActivateMenuItem(menuItem.Type, true);
                // The flyout is closed only when this page's parent is a FlyoutPage.
                if (this.Parent is FlyoutPage flyoutPage)
                {
                    flyoutPage.IsPresented = false;
                }
            }
        }

        public void OnResume()
        {
            ViewModel.RefreshMenuCommand.Execute();
        }

        public void OnSleep()
        {

        }

        public void OnStart()
        {

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Both colors are read from application resources by key and cast straight to
                // Color.
                BackgroundColor = (Color)Application.Current.Resources["ColorEffectBorder"];
#pragma warning disable CS0618 // Type or member is obsolete
                listViewMenu.BackgroundColor = (Color)Application.Current.Resources["ColorBackgroundLight"];
#pragma warning restore CS0618 // Type or member is obsolete
            }
            base.OnSizeAllocated(width, height);
        }
    }
}
