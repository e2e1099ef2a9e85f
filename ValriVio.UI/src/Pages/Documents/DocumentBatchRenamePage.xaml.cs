/*
 * Code-behind for a batch-rename popup page. It sizes the popup's content from the width the page
 * is given. When a document image finishes loading, it shows that image and hides the nearby
 * element named labelIcon.
 */
using MvvmCross;
using ValriVio.Core.ViewModels.Documents;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class DocumentBatchRenamePage : MvxPopupPage<DocumentBatchRenameViewModel>
    {
        public DocumentBatchRenamePage()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            if (width > 0 && height > 0)
            {
                if (width > 450)
                {
                    // Above 450 wide, the width grows at two-thirds the page's rate from 360,
                    // which matches the 0.8 branch exactly at 450; for example, 600 gives 360 +
                    // 150 / 1.5 = 460.
                    Content.WidthRequest = 360 + ((width - 450) / 1.5);
                }
                else
                {
                    Content.WidthRequest = width * 0.8;
                }
            }

            base.OnSizeAllocated(width, height);
        }

        private void Handle_DocumentImageLoadedSuccessfully(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            // The visibility changes are run on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (sender is VisualElement cachedImage)
                {
                    cachedImage.IsVisible = true;
                    Element rootLayout = cachedImage.Parent;
                    if (rootLayout != null)
                    {
                        // labelIcon is looked up under this image's parent, so each loaded image
                        // hides only its own icon.
                        rootLayout.FindByName<VisualElement>("labelIcon").IsVisible = false;
                    }
                }
            });
        }
    }
}
