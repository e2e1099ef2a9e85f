// Stand-in for MvvmCross: views, the view dispatcher and the presenter bases (MvvmCross.Views,
// MvvmCross.Presenters, MvvmCross.Presenters.Attributes), written from the app's calls. Platform presenters
// (Forms, Android) build on these.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Views
{
    public interface IMvxDataConsumer
    {
        object DataContext { get; set; }
    }

    public interface IMvxView : IMvxDataConsumer
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public interface IMvxView<TViewModel> : IMvxView where TViewModel : class, IMvxViewModel
    {
        new TViewModel ViewModel { get; set; }
    }

    /// <summary>The navigation service's way to the UI: shows requests and carries presentation hints
    /// (a close is an MvxClosePresentationHint), on the UI thread.</summary>
    public interface IMvxViewDispatcher : IMvxMainThreadAsyncDispatcher
    {
        Task<bool> ShowViewModel(MvxViewModelRequest request);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>View dispatcher that hands every request to an IMvxViewPresenter on the UI thread
    /// (the SynchronizationContext given here, normally captured by the setup on the UI thread).</summary>
    public class MvxViewDispatcher : MvxMainThreadAsyncDispatcher, IMvxViewDispatcher
    {
        public MvxViewDispatcher(IMvxViewPresenter presenter, SynchronizationContext uiContext) : base(uiContext)
        {
            Presenter = presenter;
        }

        public IMvxViewPresenter Presenter { get; }

        public virtual Task<bool> ShowViewModel(MvxViewModelRequest request)
            => RunOnMainThread(() => Presenter.Show(request));

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint)
            => RunOnMainThread(() => Presenter.ChangePresentation(hint));
    }

    /// <summary>View model type to view type. The setup fills it from the view assemblies and the
    /// setup's lookup dictionary and registers it in IoC.</summary>
    public interface IMvxViewsContainer
    {
        void Add(Type viewModelType, Type viewType);
        void AddAll(IDictionary<Type, Type> viewModelViewLookup);
        bool TryGetViewType(Type viewModelType, out Type viewType);
        Type GetViewType(Type viewModelType);
    }

    public class MvxViewsContainer : IMvxViewsContainer
    {
        private readonly Dictionary<Type, Type> _lookup = new Dictionary<Type, Type>();

        public void Add(Type viewModelType, Type viewType)
        {
            lock (_lookup)
                _lookup[viewModelType] = viewType;
        }

        public void AddAll(IDictionary<Type, Type> viewModelViewLookup)
        {
            if (viewModelViewLookup == null)
                return;
            foreach (var pair in viewModelViewLookup)
                Add(pair.Key, pair.Value);
        }

        /// <summary>Looks the type up, then its base types (a derived view model may use its base's view).</summary>
        public bool TryGetViewType(Type viewModelType, out Type viewType)
        {
            lock (_lookup)
            {
                for (var type = viewModelType; type != null; type = type.BaseType)
                {
                    if (_lookup.TryGetValue(type, out viewType))
                        return true;
                }
            }
            viewType = null;
            return false;
        }

        public Type GetViewType(Type viewModelType)
        {
            if (TryGetViewType(viewModelType, out var viewType))
                return viewType;
            throw new KeyNotFoundException($"No view is registered for the view model {viewModelType?.FullName}");
        }
    }
}

namespace MvvmCross.Presenters.Attributes
{
    public interface IMvxPresentationAttribute
    {
        Type ViewType { get; set; }
        Type ViewModelType { get; set; }
    }

    /// <summary>Base of the attributes a view carries to say how it is presented.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public abstract class MvxBasePresentationAttribute : Attribute, IMvxPresentationAttribute
    {
        public Type ViewType { get; set; }
        public Type ViewModelType { get; set; }
    }
}

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
        Task<bool> Close(IMvxViewModel viewModel);
        void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint;
    }

    /// <summary>How to show and close a view whose presentation attribute is of a given type.</summary>
    public class MvxPresentationAttributeAction
    {
        public Func<Type, IMvxPresentationAttribute, MvxViewModelRequest, Task<bool>> ShowAction { get; set; }
        public Func<IMvxViewModel, IMvxPresentationAttribute, Task<bool>> CloseAction { get; set; }
    }

    /// <summary>Presenter base: hint handlers registered by hint type; an MvxClosePresentationHint
    /// without a handler closes its view model.</summary>
    public abstract class MvxViewPresenter : IMvxViewPresenter
    {
        private readonly Dictionary<Type, Func<MvxPresentationHint, Task<bool>>> _hintHandlers
            = new Dictionary<Type, Func<MvxPresentationHint, Task<bool>>>();

        public abstract Task<bool> Show(MvxViewModelRequest request);

        public abstract Task<bool> Close(IMvxViewModel viewModel);

        public void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint
            => _hintHandlers[typeof(THint)] = hint => action((THint)hint);

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            if (hint == null)
                throw new ArgumentNullException(nameof(hint));
            for (var type = hint.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (_hintHandlers.TryGetValue(type, out var handler))
                    return handler(hint);
            }
            if (hint is MvxClosePresentationHint closeHint)
                return Close(closeHint.ViewModelToClose);
            return Task.FromResult(false);
        }
    }

    public interface IMvxAttributeViewPresenter : IMvxViewPresenter
    {
        IDictionary<Type, MvxPresentationAttributeAction> AttributeTypesToActionsDictionary { get; }
        void RegisterAttributeTypes();
        MvxBasePresentationAttribute GetPresentationAttribute(MvxViewModelRequest request);
        MvxBasePresentationAttribute CreatePresentationAttribute(Type viewModelType, Type viewType);
    }

    /// <summary>Presenter driven by presentation attributes: the view for the request's view model
    /// comes from IMvxViewsContainer, its attribute from the view class (or CreatePresentationAttribute
    /// when it has none), and the attribute type picks the show/close action registered in
    /// RegisterAttributeTypes.</summary>
    public abstract class MvxAttributeViewPresenter : MvxViewPresenter, IMvxAttributeViewPresenter
    {
        private IMvxViewsContainer _viewsContainer;
        private IDictionary<Type, MvxPresentationAttributeAction> _attributeTypesToActions;

        public virtual IMvxViewsContainer ViewsContainer
        {
            get => _viewsContainer ??= Mvx.IoCProvider.Resolve<IMvxViewsContainer>();
            set => _viewsContainer = value;
        }

        /// <summary>Filled by RegisterAttributeTypes on first access.</summary>
        public virtual IDictionary<Type, MvxPresentationAttributeAction> AttributeTypesToActionsDictionary
        {
            get
            {
                if (_attributeTypesToActions == null)
                {
                    _attributeTypesToActions = new Dictionary<Type, MvxPresentationAttributeAction>();
                    RegisterAttributeTypes();
                }
                return _attributeTypesToActions;
            }
        }

        public abstract void RegisterAttributeTypes();

        public abstract MvxBasePresentationAttribute CreatePresentationAttribute(Type viewModelType, Type viewType);

        public virtual MvxBasePresentationAttribute GetPresentationAttribute(MvxViewModelRequest request)
        {
            var viewModelType = request.ViewModelType;
            var viewType = ViewsContainer.GetViewType(viewModelType);
            var attribute = viewType.GetCustomAttributes<MvxBasePresentationAttribute>(true).FirstOrDefault();
            if (attribute == null)
                return CreatePresentationAttribute(viewModelType, viewType);
            attribute.ViewType ??= viewType;
            attribute.ViewModelType ??= viewModelType;
            return attribute;
        }

        /// <summary>The action registered for the attribute's type, or for its nearest base type.</summary>
        public virtual MvxPresentationAttributeAction GetPresentationAttributeAction(MvxViewModelRequest request, out MvxBasePresentationAttribute attribute)
        {
            attribute = GetPresentationAttribute(request);
            for (var type = attribute.GetType(); type != null && type != typeof(Attribute); type = type.BaseType)
            {
                if (AttributeTypesToActionsDictionary.TryGetValue(type, out var action))
                    return action;
            }
            throw new KeyNotFoundException($"No presentation action is registered for {attribute.GetType().Name}");
        }

        public override Task<bool> Show(MvxViewModelRequest request)
        {
            var action = GetPresentationAttributeAction(request, out var attribute);
            if (action.ShowAction == null)
                throw new InvalidOperationException($"{attribute.GetType().Name} has no show action");
            return action.ShowAction(attribute.ViewType, attribute, request);
        }

        public override Task<bool> Close(IMvxViewModel viewModel)
        {
            var action = GetPresentationAttributeAction(new MvxViewModelInstanceRequest(viewModel), out var attribute);
            if (action.CloseAction == null)
                throw new InvalidOperationException($"{attribute.GetType().Name} has no close action");
            return action.CloseAction(viewModel, attribute);
        }
    }
}
