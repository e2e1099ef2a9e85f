/*
 * Hooks the drawing view's JPEG save into the view model, so each save first evicts any cached
 * image for the view model's file path and then saves through the drawing view.
 */
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using ValriVio.Core.ViewModels.Drawing;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Seldenor.DrawingView.Core;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Drawing
{
    [MvxModalPresentation(WrapInNavigationPage = false)]
    [Preserve(AllMembers = true)]
    public partial class DrawingPage : MvxContentPage<DrawingViewModel>
    {
        public DrawingPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            ViewModel.ImageSaveInvoker = (s, q) =>
            {
                // Evicting the cached entry first lets image views bound to this path reload the
                // newly saved file instead of showing the old bitmap; both arguments then pass
                // unchanged to the drawing view.
                CachedImage.InvalidateCache(ViewModel.ImageFilePath, CacheType.All, true);

                return drawingView.JpegSaveInvoker(s, q);
            }; 
        }
    }
}
