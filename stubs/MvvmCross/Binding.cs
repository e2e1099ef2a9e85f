// Stand-in for MvvmCross: the binding context types (MvvmCross.Binding.BindingContext), written from the
// app's calls. Views that own a context hold their data context in it; the fluent set holds no binding
// descriptions because the app declares none.
using System;
using System.Collections.Generic;
using MvvmCross.Views;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext : IMvxDataConsumer
    {
        event EventHandler DataContextChanged;

        /// <summary>Runs the action now if a data context is set, otherwise when the first one is set.</summary>
        void DelayBind(Action action);

        /// <summary>Keeps a binding so ClearAllBindings can dispose it.</summary>
        void RegisterBinding(object target, IDisposable binding);

        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext, IDisposable
    {
        private readonly List<Action> _delayedActions = new List<Action>();
        private readonly List<KeyValuePair<object, IDisposable>> _bindings = new List<KeyValuePair<object, IDisposable>>();
        private object _dataContext;

        public MvxBindingContext()
        {
        }

        public MvxBindingContext(object dataContext)
        {
            _dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                if (ReferenceEquals(_dataContext, value))
                    return;
                _dataContext = value;
                OnDataContextChanged();
            }
        }

        protected virtual void OnDataContextChanged()
        {
            if (_dataContext != null && _delayedActions.Count > 0)
            {
                var actions = _delayedActions.ToArray();
                _delayedActions.Clear();
                foreach (var action in actions)
                    action();
            }
            DataContextChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void DelayBind(Action action)
        {
            if (_dataContext != null)
                action();
            else
                _delayedActions.Add(action);
        }

        public virtual void RegisterBinding(object target, IDisposable binding)
            => _bindings.Add(new KeyValuePair<object, IDisposable>(target, binding));

        public virtual void ClearAllBindings()
        {
            foreach (var binding in _bindings)
                binding.Value?.Dispose();
            _bindings.Clear();
            _delayedActions.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
                ClearAllBindings();
        }
    }

    /// <summary>Kept for the Android linker file.</summary>
    public class MvxTaskBasedBindingContext : MvxBindingContext
    {
        public MvxTaskBasedBindingContext()
        {
        }
    }

    /// <summary>Fluent binding set for an owner. The app builds none of its bindings this way, so the
    /// set holds no descriptions and Apply has nothing to register.</summary>
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class
    {
        public MvxFluentBindingDescriptionSet(TOwningTarget bindingContextOwner)
        {
            BindingContextOwner = bindingContextOwner;
        }

        public TOwningTarget BindingContextOwner { get; }

        public virtual void Apply()
        {
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget self)
            where TTarget : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TTarget, TSource>(self);
    }
}
