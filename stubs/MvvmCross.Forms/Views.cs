// Stand-in for MvvmCross.Forms: the Mvx pages and views (MvvmCross.Forms.Views), written from the app's calls.
// A page keeps its view model, its Forms BindingContext and its Mvx binding context in step, calls
// OnViewModelSet once for each new view model, and drives the view model's lifecycle from Forms' page events
// (raised by the platform when the page becomes visible or hidden; nothing here raises them).
using System;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Views.Base;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Xamarin.Forms;

namespace MvvmCross.Forms.Views
{
    /// <summary>A Forms element with a view model and an Mvx binding context.</summary>
    public interface IMvxElement : IMvxView, IMvxBindingContextOwner
    {
    }

    public interface IMvxElement<TViewModel> : IMvxElement, IMvxView<TViewModel> where TViewModel : class, IMvxViewModel
    {
    }

    public interface IMvxPage : IMvxElement
    {
    }

    public interface IMvxPage<TViewModel> : IMvxPage, IMvxElement<TViewModel> where TViewModel : class, IMvxViewModel
    {
    }

    public static class MvxElementExtensions
    {
        /// <summary>Keeps the element's Mvx binding context on the same data as its Forms BindingContext:
        /// each Forms binding context change is copied to the Mvx one. Does nothing for an element that is
        /// not a Forms object with an Mvx binding context.</summary>
        public static void AdaptForBinding(this IMvxEventSourcePage element)
        {
            if (element is BindableObject bindable && element is IMvxBindingContextOwner owner)
            {
                element.BindingContextChangedCalled += (sender, args) =>
                {
                    var context = owner.BindingContext;
                    if (context != null)
                        context.DataContext = bindable.BindingContext;
                };
            }
        }
    }

    /// <summary>What an Mvx element remembers of its view models: the one OnViewModelSet last ran for, and
    /// the one ViewCreated was sent to.</summary>
    internal sealed class MvxElementViewModelState
    {
        private IMvxViewModel _viewModelSet;
        private IMvxViewModel _viewModelCreated;

        /// <summary>True when the view model is new to the element and not null (OnViewModelSet is due).</summary>
        public bool TakeViewModel(IMvxViewModel viewModel)
        {
            if (ReferenceEquals(viewModel, _viewModelSet))
                return false;
            _viewModelSet = viewModel;
            return viewModel != null;
        }

        /// <summary>The page appears: ViewCreated the first time for this view model, then ViewAppearing
        /// and ViewAppeared.</summary>
        public void Appearing(IMvxViewModel viewModel)
        {
            if (viewModel == null)
                return;
            if (!ReferenceEquals(viewModel, _viewModelCreated))
            {
                _viewModelCreated = viewModel;
                viewModel.ViewCreated();
            }
            viewModel.ViewAppearing();
            viewModel.ViewAppeared();
        }

        public void Disappearing(IMvxViewModel viewModel)
        {
            if (viewModel == null)
                return;
            viewModel.ViewDisappearing();
            viewModel.ViewDisappeared();
        }
    }

    public class MvxContentPage : MvxEventSourceContentPage, IMvxPage
    {
        private readonly MvxElementViewModelState _state = new MvxElementViewModelState();
        private IMvxBindingContext _bindingContext;

        public MvxContentPage()
        {
            this.AdaptForBinding();
        }

        /// <summary>The Mvx binding context; created on first use around the Forms BindingContext.</summary>
        public new IMvxBindingContext BindingContext
        {
            get => _bindingContext ??= new MvxBindingContext(base.BindingContext);
            set => _bindingContext = value;
        }

        /// <summary>Sets the Forms BindingContext and the Mvx one together.</summary>
        public object DataContext
        {
            get => BindingContext.DataContext;
            set
            {
                base.BindingContext = value;
                BindingContext.DataContext = value;
            }
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        /// <summary>Runs once for each new (non-null) view model, however it was set.</summary>
        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext.DataContext = base.BindingContext;
            if (_state.TakeViewModel(ViewModel))
                OnViewModelSet();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _state.Appearing(ViewModel);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _state.Disappearing(ViewModel);
        }
    }

    public class MvxContentPage<TViewModel> : MvxContentPage, IMvxPage<TViewModel> where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }

    /// <summary>The master/detail page (a Forms 5 FlyoutPage) as an Mvx page.</summary>
    public class MvxMasterDetailPage : MvxEventSourceMasterDetailPage, IMvxPage
    {
        private readonly MvxElementViewModelState _state = new MvxElementViewModelState();
        private IMvxBindingContext _bindingContext;

        public MvxMasterDetailPage()
        {
            this.AdaptForBinding();
        }

        public new IMvxBindingContext BindingContext
        {
            get => _bindingContext ??= new MvxBindingContext(base.BindingContext);
            set => _bindingContext = value;
        }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set
            {
                base.BindingContext = value;
                BindingContext.DataContext = value;
            }
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext.DataContext = base.BindingContext;
            if (_state.TakeViewModel(ViewModel))
                OnViewModelSet();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _state.Appearing(ViewModel);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _state.Disappearing(ViewModel);
        }
    }

    public class MvxMasterDetailPage<TViewModel> : MvxMasterDetailPage, IMvxPage<TViewModel> where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }

    /// <summary>A ContentView with a view model. Views do not appear on their own, so only the binding
    /// contexts and OnViewModelSet are handled.</summary>
    public class MvxContentView : ContentView, IMvxElement
    {
        private readonly MvxElementViewModelState _state = new MvxElementViewModelState();
        private IMvxBindingContext _bindingContext;

        public MvxContentView()
        {
        }

        public new IMvxBindingContext BindingContext
        {
            get => _bindingContext ??= new MvxBindingContext(base.BindingContext);
            set => _bindingContext = value;
        }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set
            {
                base.BindingContext = value;
                BindingContext.DataContext = value;
            }
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        protected virtual void OnViewModelSet()
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext.DataContext = base.BindingContext;
            if (_state.TakeViewModel(ViewModel))
                OnViewModelSet();
        }
    }

    public class MvxContentView<TViewModel> : MvxContentView, IMvxElement<TViewModel> where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }
}
