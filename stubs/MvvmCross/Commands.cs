// Stand-in for MvvmCross: commands (MvvmCross.Commands), written from the app's calls.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    /// <summary>
    /// The interface has no Cancel member, unlike MvvmCross, whose async commands can cancel a
    /// running execution; here an execution ends only when its work finishes.
    /// </summary>
    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
        bool IsRunning { get; }
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
        bool IsRunning { get; }
    }

    /// <summary>CanExecuteChanged and parameter conversion shared by the commands.</summary>
    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
            => MvxMainThreadCommand.Run(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));

        /// <summary>A null parameter becomes default(T); a convertible value (for example the string
        /// "true" from XAML) is converted.</summary>
        protected static T ConvertParameter<T>(object parameter)
        {
            if (parameter is T typed)
                return typed;
            if (parameter == null)
                return default;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum && parameter is string name)
                return (T)Enum.Parse(target, name, true);
            if (parameter is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return (T)Convert.ChangeType(parameter, target, CultureInfo.InvariantCulture);
            throw new InvalidCastException($"Command parameter of type {parameter.GetType().FullName} is not a {typeof(T).FullName}");
        }
    }

    internal static class MvxMainThreadCommand
    {
        public static void Run(Action action)
        {
            var ioc = Mvx.IoCProvider;
            if (ioc != null && ioc.TryResolve<MvvmCross.Base.IMvxMainThreadAsyncDispatcher>(out var dispatcher) && !dispatcher.IsOnMainThread)
                dispatcher.ExecuteOnMainThreadAsync(action);
            else
                action();
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute();
        }

        public void Execute() => Execute(null);
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public bool CanExecute(object parameter) => CanExecute(ConvertParameter<T>(parameter));

        public bool CanExecute() => CanExecute(default(T));

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        public void Execute(object parameter) => Execute(ConvertParameter<T>(parameter));

        public void Execute() => Execute(default(T));
    }

    /// <summary>Async command core: unless concurrent runs are allowed, it cannot execute while
    /// running. Execute starts the work and lets exceptions surface on the caller's context, as an
    /// async event handler would; ExecuteAsync returns the task.</summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool _allowConcurrentExecutions;
        private int _running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool IsRunning => Volatile.Read(ref _running) > 0;

        protected bool CanStart => _allowConcurrentExecutions || !IsRunning;

        protected async Task RunAsync(Func<Task> work)
        {
            if (!_allowConcurrentExecutions && IsRunning)
                return;
            Interlocked.Increment(ref _running);
            RaiseCanExecuteChanged();
            try
            {
                await work();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                Interlocked.Decrement(ref _running);
                RaiseCanExecuteChanged();
            }
        }

        protected static async void Fire(Func<Task> run)
        {
            await run();
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => CanStart && (_canExecute == null || _canExecute());

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter) => Fire(() => ExecuteAsync(parameter));

        public void Execute() => Execute(null);

        public Task ExecuteAsync(object parameter = null)
            => CanExecute(parameter) ? RunAsync(_execute) : Task.CompletedTask;
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => CanStart && (_canExecute == null || _canExecute(parameter));

        public bool CanExecute(object parameter) => CanExecute(ConvertParameter<T>(parameter));

        public bool CanExecute() => CanExecute(default(T));

        public void Execute(T parameter) => Fire(() => ExecuteAsync(parameter));

        public void Execute(object parameter) => Execute(ConvertParameter<T>(parameter));

        public void Execute() => Execute(default(T));

        public Task ExecuteAsync(T parameter)
            => CanExecute(parameter) ? RunAsync(() => _execute(parameter)) : Task.CompletedTask;
    }

    /// <summary>Kept for the linker file.</summary>
    public class MvxCommandCollectionBuilder
    {
        /// <summary>
        /// The class has no members in this stub, unlike MvvmCross, whose builder creates a command
        /// collection from an owner's methods by naming convention.
        /// </summary>
        public MvxCommandCollectionBuilder()
        {
        }
    }
}
