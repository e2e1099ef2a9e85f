using System;

using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;

using ValriVio.Core.Models.Device;
using ValriVio.Core.ViewModels.Documents;

using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Documents
{
    [MvxMasterDetailPagePresentation(Position = MasterDetailPosition.Detail, WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailPreviewerPage : MvxContentPage<EmailPreviewerViewModel>
    {
        /// <summary>
        /// Last allocated size; starts at zero so the first positive size always applies padding.
        /// </summary>
        private double _lastWidth = 0;
        private double _lastHeight = 0;

        public EmailPreviewerPage()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Zero or negative sizes come from layout passes before the page is measured, so
            // padding is left unchanged.
            if (width <= 0 || height <= 0)
            {
                base.OnSizeAllocated(width, height);
                return;
            }

            // Layout often repeats the same size; skipping avoids resetting Padding, which would
            // trigger another layout pass.
            if (_lastWidth == width && _lastHeight == height)
            {
                base.OnSizeAllocated(width, height);
                return;
            }

            _lastWidth = width;
            _lastHeight = height;

            Thickness<float> safeAreaInsets = ViewModel.DeviceInfoAdapter.SafeAreaInsets;
            // Each side uses the larger of 6 and its inset, e.g. left inset 44 gives 44, inset 0
            // gives 6. Top is fixed at 6.
            gridMain.Padding = new Xamarin.Forms.Thickness(
                Math.Max(6d, (double)safeAreaInsets.Left),
                6d,
                Math.Max(6d, (double)safeAreaInsets.Right),
                Math.Max(6d, (double)safeAreaInsets.Bottom)
            );

            base.OnSizeAllocated(width, height);
        }
    }
}
