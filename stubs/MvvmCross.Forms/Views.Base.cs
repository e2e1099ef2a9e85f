// Stand-in for MvvmCross.Forms: the event-source pages (MvvmCross.Forms.Views.Base), written from the app's
// calls. Each page raises an event after Forms' own OnAppearing, OnDisappearing, OnBindingContextChanged and
// OnParentSet, so the Mvx pages (and the app's own popup page) can react to them.
using System;
using MvvmCross.Base;
using Xamarin.Forms;

namespace MvvmCross.Forms.Views.Base
{
    /// <summary>A page that reports Forms' page events. The events are raised after the base call.</summary>
    public interface IMvxEventSourcePage
    {
        event EventHandler AppearingCalled;
        event EventHandler DisappearingCalled;
        event EventHandler BindingContextChangedCalled;
        event EventHandler ParentSetCalled;
    }

    public class MvxEventSourceContentPage : ContentPage, IMvxEventSourcePage
    {
        public event EventHandler AppearingCalled;
        public event EventHandler DisappearingCalled;
        public event EventHandler BindingContextChangedCalled;
        public event EventHandler ParentSetCalled;

        protected override void OnAppearing()
        {
            base.OnAppearing();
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

    /// <summary>FlyoutPage (the master/detail page of Forms 5) with the page events.</summary>
    public class MvxEventSourceMasterDetailPage : FlyoutPage, IMvxEventSourcePage
    {
        public event EventHandler AppearingCalled;
        public event EventHandler DisappearingCalled;
        public event EventHandler BindingContextChangedCalled;
        public event EventHandler ParentSetCalled;

        protected override void OnAppearing()
        {
            base.OnAppearing();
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
