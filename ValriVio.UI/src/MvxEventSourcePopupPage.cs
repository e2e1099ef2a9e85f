/*
 * Adapts an Rg.Plugins.Popup page to the MvvmCross event-source page contract so that MvvmCross
 * can track view lifecycle and binding changes for popups. Each override calls the base
 * implementation first and then raises the matching event.
 */
using System;
using MvvmCross;
using MvvmCross.Base;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace ValriVio.UI
{
    [Preserve(AllMembers = true)]
    public class MvxEventSourcePopupPage : PopupPage, MvvmCross.Forms.Views.Base.IMvxEventSourcePage
    {
        public event EventHandler AppearingCalled;

        public event EventHandler DisappearingCalled;

        public event EventHandler BindingContextChangedCalled;

        public event EventHandler ParentSetCalled;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Raised after base.OnAppearing, so subscribers run once the page's own appearing
            // logic has finished.
            AppearingCalled.Raise(this);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            DisappearingCalled.Raise(this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            BindingContextChangedCalled.Raise(this);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            ParentSetCalled.Raise(this);
        }
    }
}
