/*
 * Gives a popup page the MvvmCross view contract. It has a lazily created binding context, a
 * DataContext that feeds both the Xamarin.Forms and MvvmCross binding contexts, and a ViewModel
 * read back from that DataContext. Appearing and disappearing calls are forwarded to the view
 * model's lifecycle hooks. A generic subclass types the ViewModel and the binding sets, and a
 * presentation attribute pins WrapInNavigationPage to false.
 */
using System;
using MvvmCross.Forms.Views;
using MvvmCross.Binding.BindingContext;
using Mvx = MvvmCross.Mvx;
using MvvmCross.Forms.Views.Base;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms.Xaml;
using MvvmCross;

namespace ValriVio.UI
{       
    [MvvmCross.Preserve(AllMembers = true)]
    public class MvxPopupPage : MvxEventSourcePopupPage, IMvxPage
    {
        IMvxBindingContext _bindingContext;

        public MvxPopupPage()
        {
            this.AdaptForBinding();
        }
        /// <summary>
        /// Setting writes the value to the base Xamarin.Forms BindingContext and to the MvvmCross
        /// binding context, so both binding systems see the same object. Reading goes through the
        /// MvvmCross side only.
        /// </summary>
        public new object DataContext
        {
            get
            {
                return BindingContext.DataContext;
            }
            set
            {
                base.BindingContext = value;
                BindingContext.DataContext = value;
            }
        }

        /// <summary>
        /// Created on first read from whatever the base Xamarin.Forms BindingContext holds at that
        /// moment. Later reads return that same instance until the setter replaces it.
        /// </summary>
        public new IMvxBindingContext BindingContext
        {
            get
            {
                if ( _bindingContext == null )
                {
                    BindingContext = new MvxBindingContext(base.BindingContext);
                }
                return _bindingContext;
            }
            set
            {
                _bindingContext = value;
            }
        }

        /// <summary>
        /// Returns null when the DataContext is not an IMvxViewModel. Setting goes through
        /// DataContext first, so an OnViewModelSet override already sees the new view model.
        /// </summary>
        public MvvmCross.ViewModels.IMvxViewModel ViewModel
        {
            get
            {
                return this.DataContext as MvvmCross.ViewModels.IMvxViewModel;
            }
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }


        /// <summary>
        /// The two lifecycle calls run back to back after the base handler, and both are skipped
        /// when there is no view model.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.ViewAppearing();
            ViewModel?.ViewAppeared();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }
    }

    public class MvxPopupPage<TViewModel> : MvxPopupPage, IMvxPage<TViewModel> where TViewModel : class, MvvmCross.ViewModels.IMvxViewModel
    {

        public new TViewModel ViewModel
        {
            // Throws InvalidCastException if the page holds a view model of another type; a null
            // view model passes through as null.
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }


        public MvxFluentBindingDescriptionSet<IMvxElement<TViewModel>, TViewModel> CreateBindingSet()
        {
            return this.CreateBindingSet<IMvxElement<TViewModel>, TViewModel>();
        }

    }


    [MvvmCross.Preserve(AllMembers = true)]
    public class MvxPopupPagePresentationAttribute : MvxPagePresentationAttribute
    {
        /// <summary>
        /// Always reports false. Assigning false is ignored and assigning true throws, so this
        /// attribute never asks for a navigation page wrapper.
        /// </summary>
        public override bool WrapInNavigationPage
        {
            get { return false; }
            set
            {
                if (value)
                {
                    throw new InvalidOperationException("MvxPopupPagePresentationAttribute can have WrapInNavigationPage set to true!");
                }
            }

        }
    }
}
