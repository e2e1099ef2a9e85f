/*
 * Popup page that sizes its content from the space the layout pass gives it, setting the content's
 * requested width before the base layout runs.
 */
using MvvmCross;
using MvvmCross.Forms.Core;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class OfflineCacheSyncPage : MvxPopupPage<ValriVio.Core.ViewModels.Addresses.OfflineCacheSyncViewModel>
    {
        public OfflineCacheSyncPage()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            if ((width > 0) && (height > 0))
            {
                // Both branches give 360 at width 450, so the content widens without a jump; for
                // example, 600 gives 360 + 150 / 1.5 = 460.
                if (width > 450)
                {
                    Content.WidthRequest = 360 + ((width - 450) / 1.5);
                }
                else
                {
                    Content.WidthRequest = width * .80;
                }
            }

            base.OnSizeAllocated(width, height);
        }
    }
}
