/*
 * Builds the main menu header from its XAML and, on Android Lollipop or newer, makes the top box
 * 40 units tall.
 */
using Xamarin.Forms.Xaml;
using MvvmCross;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Device;
using System.CodeDom.Compiler;

namespace ValriVio.UI.Pages.Main
{
    [Preserve(AllMembers = true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuHeaderView : Xamarin.Forms.StackLayout
    {
        public MainMenuHeaderView()
        {
            // Must run first, because it creates boxViewTop from the XAML.
            InitializeComponent();

            // The adapter must already be registered in the MvvmCross container when this view is
            // built.
            if (Mvx.IoCProvider.Resolve<IDeviceInfoAdapter>().OSInfo.IsAndroidLollipopOrNewer())
            {
                boxViewTop.HeightRequest = 40;
            }
        }
    }
}
