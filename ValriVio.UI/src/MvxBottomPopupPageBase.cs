/*
 * Lays out a bottom-sheet popup using absolute coordinates inside an AbsoluteLayout. The subclass
 * provides three views and the fraction of the height that the sheet fills. A tappable area covers
 * the top of the screen, the main view fills the bottom fraction, and a toolbar sits just above
 * the main view. Layout reruns only when the allocated size changes or is forced, and it adjusts
 * for status-bar and soft-button insets on the OS versions that report them.
 */
using Acr.UserDialogs;
using ValriVio.Core.Adapters;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.Device;
using ValriVio.Core.Services;
using ValriVio.Core.ViewModels;
using ValriVio.UI.Helpers;
using ValriVio.UI.Resources;
using ValriVio.UI.ValueConverters;
using MvvmCross;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using ValriVio.Core.Helpers;
using Xamarin.Forms;

namespace ValriVio.UI
{
    public abstract class MvxBottomPopupPageBase<TViewModel> : MvxPopupPage<TViewModel> where TViewModel : class, IMvxViewModel
    {
        /// <summary>
        /// Read once from the application resource dictionary; the constructor throws if the
        /// "SizeButtonIcon" key is missing or its value is not a double.
        /// </summary>
        protected readonly double _toolbarHeight;

        protected double LastWidth { get; private set; }
        protected double LastHeight { get; private set; }

        protected abstract IDeviceInfoAdapter DeviceInfoAdapter { get; }

        protected abstract View ViewCancellable { get; }
        protected abstract View MainView { get; }
        protected abstract View ToolbarView { get; }

        protected MvxBottomPopupPageBase()
        {
            _toolbarHeight = (double)Application.Current.Resources["SizeButtonIcon"];
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Layout runs before the base handler so that view bounds are set while this size
            // allocation is processed.
            LayoutChildren(width, height, forceLayout: false);
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Returns the fraction of the page height given to the main view, for example 0.6 for the
        /// bottom 60 percent.
        /// </summary>
        protected abstract double GetLayoutProportionalHeight(double height);

        protected virtual bool LayoutChildren(double width, double height, bool forceLayout)
        {
            // forceLayout bypasses both checks in ShouldLayout, so a forced call also lays out at
            // zero or unchanged sizes.
            if (!ShouldLayout(width, height) && !forceLayout)
                return false;

            LastWidth = width;
            LastHeight = height;

            double layoutProportionalHeight = GetLayoutProportionalHeight(height);

            double statusBarHeight = DeviceInfoAdapter.StatusBarHeightInPoints;
            double softButtonsBarHeight = DeviceInfoAdapter.SoftButtonsBarHeightInPoints;
            double softButtonsBarWidth = DeviceInfoAdapter.SoftButtonsBarWidthInPoints;
            // Insets are ignored on platform versions that do not report them: the status-bar
            // height before iOS 11 and the soft-button bar before Android Lollipop.
            if (!DeviceInfoAdapter.OSInfo.Is_iOS11_OrNewer())
                statusBarHeight = 0;
            if (!DeviceInfoAdapter.OSInfo.IsAndroidLollipopOrNewer())
            {
                softButtonsBarHeight = 0;
                softButtonsBarWidth = 0;
            }

            AbsoluteLayout.SetLayoutFlags(ViewCancellable, AbsoluteLayoutFlags.None);
            // Example with height 800 and fraction 0.6: the cancellable area spans y 0 to 320 and
            // is narrowed by the soft-button bar width.
            AbsoluteLayout.SetLayoutBounds(ViewCancellable,
                new Rectangle(
                    0,
                    0,
                    width - softButtonsBarWidth,
                    LastHeight * (1 - layoutProportionalHeight)
                )
            );
            ViewCancellable.IsVisible = true;

            AbsoluteLayout.SetLayoutFlags(MainView, AbsoluteLayoutFlags.None);
            // Continuing the example, the main view starts at y 320, and its height of 480 is
            // reduced by the platform inset chosen by OnPlatform from the status-bar and
            // soft-button heights.
            AbsoluteLayout.SetLayoutBounds(MainView,
                new Rectangle(
                    0,
                    LastHeight * (1 - layoutProportionalHeight),
                    width - softButtonsBarWidth,
                    LastHeight * layoutProportionalHeight - this.OnPlatform(statusBarHeight, softButtonsBarHeight)
                )
            );
            MainView.IsVisible = true;

            AbsoluteLayout.SetLayoutFlags(ToolbarView, AbsoluteLayoutFlags.None);
            // The toolbar ends exactly where the main view begins, at y 320 minus the toolbar
            // height, so it covers the bottom of the cancellable area.
            AbsoluteLayout.SetLayoutBounds(ToolbarView,
                new Rectangle(
                    0,
                    LastHeight * (1 - layoutProportionalHeight) - _toolbarHeight,
                    width - softButtonsBarWidth,
                    _toolbarHeight
                )
            );
            ToolbarView.IsVisible = true;
            return true;
        }

        protected bool ShouldLayout(double width, double height)
        {
            // Zero or negative sizes occur before the page is measured and are skipped.
            if (width <= 0 || height <= 0)
                return false;
            // Exact comparison with the last laid-out size prevents repeated layout passes when
            // the same size is allocated again.
            if (LastWidth == width && LastHeight == height)
                return false;

            return true;
        }
    }
}
