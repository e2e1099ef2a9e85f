// Stand-in for MvvmCross: view models, their lifecycle, requests, loader, application and app start
// (MvvmCross.ViewModels), written from the app's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;

namespace MvvmCross.ViewModels
{
    /// <summary>INotifyPropertyChanged base. When an IMvxMainThreadAsyncDispatcher is registered, events
    /// raised off the UI thread are posted to it.</summary>
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public virtual Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
            => RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        public virtual Task RaiseAllPropertiesChanged()
            => RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));

        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
            => MvxMainThread.Run(() => PropertyChanged?.Invoke(this, changedArgs));
    }

    /// <summary>Runs notifications on the UI thread when a dispatcher is registered and the caller is elsewhere.</summary>
    internal static class MvxMainThread
    {
        public static Task Run(Action action)
        {
            var ioc = Mvx.IoCProvider;
            if (ioc != null && ioc.TryResolve<IMvxMainThreadAsyncDispatcher>(out var dispatcher) && !dispatcher.IsOnMainThread)
                return dispatcher.ExecuteOnMainThreadAsync(action);
            action();
            return Task.CompletedTask;
        }
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }
    }

    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Prepare();
        Task Initialize();
        MvxNotifyTask InitializeTask { get; set; }
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<in TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        protected MvxViewModel()
        {
        }

        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }

        public virtual void Prepare() { }

        public virtual Task Initialize() => Task.CompletedTask;

        public MvxNotifyTask InitializeTask { get; set; }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxNavigationViewModel : MvxViewModel
    {
        private ILogger _log;

        protected MvxNavigationViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService)
        {
            LoggerFactory = logFactory;
            NavigationService = navigationService;
        }

        protected virtual IMvxNavigationService NavigationService { get; }

        protected virtual ILoggerFactory LoggerFactory { get; }

        /// <summary>Built from the factory; a no-op logger when the view model got no factory.</summary>
        protected virtual ILogger Log
            => _log ??= LoggerFactory?.CreateLogger(GetType().FullName) ?? NullLogger.Instance;
    }

    /// <summary>Empty view model (used by the Android linker file).</summary>
    public class MvxNullViewModel : MvxViewModel
    {
    }

    /// <summary>Watches a task for bindings; exceptions are caught and handed to onException, never thrown.</summary>
    public sealed class MvxNotifyTask : INotifyPropertyChanged
    {
        private readonly Action<Exception> _onException;

        private MvxNotifyTask(Task task, Action<Exception> onException)
        {
            Task = task;
            _onException = onException;
            TaskCompleted = MonitorTaskAsync(task);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Task Task { get; }

        /// <summary>Completes when Task completes, whatever its outcome; never faults.</summary>
        public Task TaskCompleted { get; }

        public TaskStatus Status => Task.Status;
        public bool IsCompleted => Task.IsCompleted;
        public bool IsNotCompleted => !Task.IsCompleted;
        public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;
        public bool IsCanceled => Task.IsCanceled;
        public bool IsFaulted => Task.IsFaulted;
        public AggregateException Exception => Task.Exception;
        public Exception InnerException => Exception?.InnerException;
        public string ErrorMessage => InnerException?.Message;

        public static MvxNotifyTask Create(Func<Task> asyncAction, Action<Exception> onException = null)
        {
            Task task;
            try
            {
                task = asyncAction() ?? Task.CompletedTask;
            }
            catch (Exception ex)
            {
                task = Task.FromException(ex);
            }
            return new MvxNotifyTask(task, onException);
        }

        public static MvxNotifyTask Create(Task task, Action<Exception> onException = null)
            => new MvxNotifyTask(task ?? Task.CompletedTask, onException);

        private async Task MonitorTaskAsync(Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                try
                {
                    _onException?.Invoke(ex);
                }
                catch (Exception handlerEx)
                {
                    MvxLogHost.Default.LogError(handlerEx, "MvxNotifyTask exception handler failed");
                }
            }
            finally
            {
                NotifyProperties();
            }
        }

        private void NotifyProperties()
        {
            var handler = PropertyChanged;
            if (handler == null)
                return;
            MvxMainThread.Run(() =>
            {
                foreach (var name in new[] { nameof(Status), nameof(IsCompleted), nameof(IsNotCompleted),
                             nameof(IsSuccessfullyCompleted), nameof(IsCanceled), nameof(IsFaulted),
                             nameof(Exception), nameof(InnerException), nameof(ErrorMessage) })
                    handler(this, new PropertyChangedEventArgs(name));
            });
        }
    }

    /// <summary>What to show: the view model type, plus string values for the presenter.</summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest()
        {
        }

        public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle = null, IMvxBundle presentationBundle = null)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle?.Data;
            PresentationValues = presentationBundle?.Data;
        }

        public Type ViewModelType { get; set; }
        public IDictionary<string, string> ParameterValues { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
    }

    public class MvxViewModelRequest<TViewModel> : MvxViewModelRequest where TViewModel : IMvxViewModel
    {
        public MvxViewModelRequest() : base(typeof(TViewModel))
        {
        }
    }

    /// <summary>A request whose view model is already loaded. The navigation service sends these; a
    /// presenter uses ViewModelInstance instead of loading a new view model.</summary>
    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(Type viewModelType) : base(viewModelType)
        {
        }

        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance) : base(viewModelInstance.GetType())
        {
            ViewModelInstance = viewModelInstance;
        }

        public IMvxViewModel ViewModelInstance { get; set; }
    }

    public abstract class MvxPresentationHint
    {
        protected MvxPresentationHint()
        {
        }

        protected MvxPresentationHint(IMvxBundle body)
        {
            Body = body;
        }

        public IMvxBundle Body { get; }
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; }
    }

    /// <summary>Marker for view model locators; the loader builds view models through IoC itself.</summary>
    public interface IMvxViewModelLocatorCollection
    {
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
    }

    /// <summary>Builds view models by constructor injection, calls Prepare() and Prepare(param), then
    /// starts Initialize and keeps it in InitializeTask.</summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public MvxViewModelLoader(IMvxViewModelLocatorCollection locatorCollection)
        {
            LocatorCollection = locatorCollection;
        }

        protected IMvxViewModelLocatorCollection LocatorCollection { get; }

        /// <summary>
        /// savedState and navigationArgs are ignored in this stub, unlike MvvmCross, whose loader
        /// hands saved state back to the new view model.
        /// </summary>
        public virtual IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest && instanceRequest.ViewModelInstance != null)
                return instanceRequest.ViewModelInstance;

            var viewModel = Construct(request);
            viewModel.Prepare();
            StartInitialize(viewModel);
            return viewModel;
        }

        public virtual IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest && instanceRequest.ViewModelInstance != null)
                return instanceRequest.ViewModelInstance;

            var viewModel = Construct(request);
            if (!(viewModel is IMvxViewModel<TParameter> withParameter))
                throw new InvalidOperationException($"{viewModel.GetType().FullName} does not take a parameter of type {typeof(TParameter).FullName}");
            viewModel.Prepare();
            withParameter.Prepare(param);
            StartInitialize(viewModel);
            return viewModel;
        }

        /// <summary>
        /// The locator collection given to the constructor is never consulted here, and the type is
        /// built straight through IoC. MvvmCross instead asks that collection for a view model
        /// locator and throws when it finds none.
        /// </summary>
        protected virtual IMvxViewModel Construct(MvxViewModelRequest request)
        {
            if (request?.ViewModelType == null)
                throw new ArgumentException("The request names no view model type", nameof(request));
            var viewModel = Mvx.IoCProvider.IoCConstruct(request.ViewModelType) as IMvxViewModel
                ?? throw new InvalidOperationException($"{request.ViewModelType.FullName} is not an IMvxViewModel");
            return viewModel;
        }

        protected virtual void StartInitialize(IMvxViewModel viewModel)
        {
            viewModel.InitializeTask = MvxNotifyTask.Create(
                () => viewModel.Initialize(),
                ex => MvxLogHost.Default.LogError(ex, "Initialize of {ViewModel} failed", viewModel.GetType().Name));
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
        Task Startup();
        void Reset();
    }

    /// <summary>The app's core class: Initialize registers services and the app start.</summary>
    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        public virtual Task Startup() => Task.CompletedTask;

        public virtual void Reset()
        {
        }

        /// <summary>Registers TMvxAppStart as IMvxAppStart, built by constructor injection on first resolve.</summary>
        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
            => Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, MvxAppStart<TViewModel>>();

        protected void RegisterAppStart(IMvxAppStart appStart)
            => Mvx.IoCProvider.RegisterSingleton(appStart);
    }

    /// <summary>Shows the first screen. The platform resolves it from IoC and calls Start or StartAsync.</summary>
    public interface IMvxAppStart
    {
        void Start(object hint = null);
        Task StartAsync(object hint = null);
        bool IsStarted { get; }
        void ResetStart();
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }

        protected IMvxNavigationService NavigationService { get; }

        public virtual bool IsStarted { get; private set; }

        /// <summary>Starts without waiting; a failure is logged (or thrown at once when it happens synchronously).</summary>
        public void Start(object hint = null)
        {
            // This stub has no guard against a second start and runs StartAsync again on every
            // call. MvvmCross's Start returns at once when a start has already begun, until
            // ResetStart clears that.
            var task = StartAsync(hint);
            if (task.IsCompleted)
            {
                task.GetAwaiter().GetResult();
                return;
            }
            task.ContinueWith(t => MvxLogHost.Default.LogError(t.Exception, "App start failed"),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        public virtual async Task StartAsync(object hint = null)
        {
            if (Application != null)
                await Application.Startup();
            await NavigateToFirstViewModel(hint);
            IsStarted = true;
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);

        public virtual void ResetStart()
        {
            IsStarted = false;
            Application?.Reset();
        }
    }

    public class MvxAppStart<TViewModel> : MvxAppStart where TViewModel : IMvxViewModel
    {
        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
            : base(application, navigationService)
        {
        }

        protected override Task NavigateToFirstViewModel(object hint = null)
            => NavigationService.Navigate<TViewModel>();
    }
}
