// Stand-in for MvvmCross: the root namespace (Mvx, PreserveAttribute) and the small namespaces the app
// imports (Base, Logging, Localization, Converters), written from the app's calls.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross.IoC;
using MvvmCross.Logging;

namespace MvvmCross
{
    /// <summary>Static access to the container the setup created (null before MvxIoCProvider.Initialize).</summary>
    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider => MvxIoCProvider.Instance;
    }

    /// <summary>Linker hint; has no effect at run time.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface
        | AttributeTargets.Delegate | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property
        | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}

namespace MvvmCross.Base
{
    public static class MvxDelegateExtensions
    {
        public static void Raise(this EventHandler eventHandler, object sender)
        {
            eventHandler?.Invoke(sender, EventArgs.Empty);
        }
    }

    /// <summary>Runs work on the UI thread. Registered in IoC by the setup; property and command
    /// notifications are marshalled through it when it is registered.</summary>
    public interface IMvxMainThreadAsyncDispatcher
    {
        bool IsOnMainThread { get; }
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
    }

    /// <summary>Dispatcher over the SynchronizationContext of the UI thread (captured by whoever creates
    /// it). With no context every call runs inline.</summary>
    public class MvxMainThreadAsyncDispatcher : IMvxMainThreadAsyncDispatcher
    {
        protected SynchronizationContext UiContext { get; }

        public MvxMainThreadAsyncDispatcher(SynchronizationContext uiContext)
        {
            UiContext = uiContext;
        }

        public virtual bool IsOnMainThread => UiContext == null || SynchronizationContext.Current == UiContext;

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            return ExecuteOnMainThreadAsync(() => { action(); return Task.CompletedTask; }, maskExceptions);
        }

        public async Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true)
        {
            try
            {
                await RunOnMainThread(async () => { await action().ConfigureAwait(false); return true; }).ConfigureAwait(false);
            }
            catch (Exception ex) when (maskExceptions)
            {
                MvxLogHost.Default.LogError(ex, "Exception masked on the main thread");
            }
        }

        /// <summary>Runs the function on the UI thread (inline when already there) and hands back its
        /// result or exception.</summary>
        protected Task<T> RunOnMainThread<T>(Func<Task<T>> function)
        {
            if (IsOnMainThread)
            {
                try
                {
                    return function();
                }
                catch (Exception ex)
                {
                    return Task.FromException<T>(ex);
                }
            }

            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            UiContext.Post(async _ =>
            {
                try
                {
                    tcs.TrySetResult(await function());
                }
                catch (OperationCanceledException)
                {
                    tcs.TrySetCanceled();
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            }, null);
            return tcs.Task;
        }
    }
}

namespace MvvmCross.Logging
{
    /// <summary>Loggers for the stand-in's own messages; built from the ILoggerFactory the setup registers.</summary>
    public static class MvxLogHost
    {
        private static ILogger _default;

        public static ILogger Default
        {
            get => _default ?? GetLog("MvvmCross");
            set => _default = value;
        }

        public static ILogger GetLog(string categoryName)
        {
            if (Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve<ILoggerFactory>(out var factory))
                return factory.CreateLogger(categoryName);
            return NullLogger.Instance;
        }

        public static ILogger GetLog<T>() => GetLog(typeof(T).FullName);
    }
}

namespace MvvmCross.Localization
{
    /// <summary>Text lookup by namespace, type and name (the app localizes through its own LocalizedResources).</summary>
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }
}

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
