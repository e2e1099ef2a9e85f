// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// WorkManager keeps the requested work on the device (Device.ScheduledWork); the device stand-in runs it
// when told to (Device.RunScheduledWorkAsync), creating each worker with (Context, WorkerParameters).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.StandIn;

namespace AndroidX.Work
{
    public enum NetworkType
    {
        NotRequired = 0,
        Connected = 1,
        Unmetered = 2,
        NotRoaming = 3,
        Metered = 4,
    }

    public enum BackoffPolicy
    {
        Exponential = 0,
        Linear = 1,
    }

    public enum ExistingPeriodicWorkPolicy
    {
        Replace = 0,
        Keep = 1,
        Update = 2,
    }

    public enum ExistingWorkPolicy
    {
        Replace = 0,
        Keep = 1,
        Append = 2,
        AppendOrReplace = 3,
    }

    public interface IOperation : IJavaObject, Java.Interop.IJavaPeerable
    {
    }

    /// <summary>
    /// This Operation has no members, unlike WorkManager's Operation, which reports its State and
    /// Result, so enqueue and cancel calls here give callers nothing to observe or wait on.
    /// </summary>
    sealed class Operation : Java.Lang.Object, IOperation
    {
    }

    public sealed class Constraints : Java.Lang.Object
    {
        public static readonly Constraints None = new Constraints(NetworkType.NotRequired, false, false);

        Constraints(NetworkType networkType, bool charging, bool batteryNotLow)
        {
            RequiredNetworkType = networkType;
            RequiresCharging = charging;
            RequiresBatteryNotLow = batteryNotLow;
        }

        public NetworkType RequiredNetworkType { get; }
        public bool RequiresCharging { get; }
        public bool RequiresBatteryNotLow { get; }

        public sealed class Builder : Java.Lang.Object
        {
            NetworkType _networkType = NetworkType.NotRequired;
            bool _charging;
            bool _batteryNotLow;

            public Builder SetRequiredNetworkType(NetworkType networkType)
            {
                _networkType = networkType;
                return this;
            }

            public Builder SetRequiresCharging(bool requiresCharging)
            {
                _charging = requiresCharging;
                return this;
            }

            public Builder SetRequiresBatteryNotLow(bool requiresBatteryNotLow)
            {
                _batteryNotLow = requiresBatteryNotLow;
                return this;
            }

            public Constraints Build() => new Constraints(_networkType, _charging, _batteryNotLow);
        }
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        public const long DefaultBackoffDelayMillis = 30000;
        public const long MinBackoffMillis = 10000;
        public const long MaxBackoffMillis = 5 * 60 * 60 * 1000;

        internal WorkRequest(Type workerType, Constraints constraints, BackoffPolicy backoffPolicy, TimeSpan backoffDelay, IEnumerable<string> tags)
        {
            Id = Guid.NewGuid();
            WorkerType = workerType;
            Constraints = constraints ?? Constraints.None;
            BackoffPolicy = backoffPolicy;
            BackoffDelay = backoffDelay;
            Tags = new HashSet<string>(tags ?? Enumerable.Empty<string>()) { workerType.FullName };
        }

        public Guid Id { get; }
        public Type WorkerType { get; }
        public Constraints Constraints { get; }
        public BackoffPolicy BackoffPolicy { get; }
        public TimeSpan BackoffDelay { get; }
        public IReadOnlyCollection<string> Tags { get; }
    }

    public sealed class PeriodicWorkRequest : WorkRequest
    {
        /// <summary>The shortest period WorkManager accepts: 15 minutes.</summary>
        public const long MinPeriodMillis = 15 * 60 * 1000;

        /// <summary>The shortest flex window WorkManager accepts: 5 minutes.</summary>
        public const long MinFlexMillis = 5 * 60 * 1000;

        PeriodicWorkRequest(Type workerType, TimeSpan repeatInterval, TimeSpan flexInterval, Constraints constraints, BackoffPolicy backoffPolicy, TimeSpan backoffDelay, IEnumerable<string> tags)
            : base(workerType, constraints, backoffPolicy, backoffDelay, tags)
        {
            RepeatInterval = repeatInterval;
            FlexInterval = flexInterval;
        }

        public TimeSpan RepeatInterval { get; }

        public TimeSpan FlexInterval { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Type _workerType;
            readonly TimeSpan _repeatInterval;
            readonly TimeSpan _flexInterval;
            readonly List<string> _tags = new List<string>();
            Constraints _constraints = Constraints.None;
            BackoffPolicy _backoffPolicy = BackoffPolicy.Exponential;
            TimeSpan _backoffDelay = TimeSpan.FromMilliseconds(DefaultBackoffDelayMillis);

            /// <summary>Periods and flex windows below the minimums are raised to them, as WorkManager does.</summary>
            public Builder(Type workerType, TimeSpan repeatInterval, TimeSpan flexInterval)
            {
                if (workerType == null || !typeof(ListenableWorker).IsAssignableFrom(workerType))
                {
                    throw new ArgumentException("A worker type deriving from ListenableWorker is needed.", nameof(workerType));
                }

                _workerType = workerType;
                _repeatInterval = TimeSpan.FromMilliseconds(Math.Max(repeatInterval.TotalMilliseconds, MinPeriodMillis));
                var flex = Math.Max(flexInterval.TotalMilliseconds, MinFlexMillis);
                _flexInterval = TimeSpan.FromMilliseconds(Math.Min(flex, _repeatInterval.TotalMilliseconds));
            }

            public Builder(Type workerType, TimeSpan repeatInterval) : this(workerType, repeatInterval, repeatInterval)
            {
            }

            public Builder SetBackoffCriteria(BackoffPolicy backoffPolicy, TimeSpan backoffDelay)
            {
                _backoffPolicy = backoffPolicy;
                var millis = Math.Min(Math.Max(backoffDelay.TotalMilliseconds, MinBackoffMillis), MaxBackoffMillis);
                _backoffDelay = TimeSpan.FromMilliseconds(millis);
                return this;
            }

            public Builder SetConstraints(Constraints constraints)
            {
                _constraints = constraints ?? Constraints.None;
                return this;
            }

            public Builder AddTag(string tag)
            {
                _tags.Add(tag);
                return this;
            }

            public PeriodicWorkRequest Build() =>
                new PeriodicWorkRequest(_workerType, _repeatInterval, _flexInterval, _constraints, _backoffPolicy, _backoffDelay, _tags);
        }
    }

    public sealed class OneTimeWorkRequest : WorkRequest
    {
        OneTimeWorkRequest(Type workerType, TimeSpan initialDelay, Constraints constraints, BackoffPolicy backoffPolicy, TimeSpan backoffDelay, IEnumerable<string> tags)
            : base(workerType, constraints, backoffPolicy, backoffDelay, tags)
        {
            InitialDelay = initialDelay;
        }

        public TimeSpan InitialDelay { get; }

        public static OneTimeWorkRequest From(Type workerType) => new Builder(workerType).Build();

        public sealed class Builder : Java.Lang.Object
        {
            readonly Type _workerType;
            readonly List<string> _tags = new List<string>();
            Constraints _constraints = Constraints.None;
            BackoffPolicy _backoffPolicy = BackoffPolicy.Exponential;
            TimeSpan _backoffDelay = TimeSpan.FromMilliseconds(DefaultBackoffDelayMillis);
            TimeSpan _initialDelay;

            public Builder(Type workerType)
            {
                if (workerType == null || !typeof(ListenableWorker).IsAssignableFrom(workerType))
                {
                    throw new ArgumentException("A worker type deriving from ListenableWorker is needed.", nameof(workerType));
                }

                _workerType = workerType;
            }

            public Builder SetInitialDelay(TimeSpan delay)
            {
                _initialDelay = delay;
                return this;
            }

            /// <summary>
            /// The delay is kept exactly as given, whereas WorkManager and the periodic builder
            /// above clamp it to between MinBackoffMillis and MaxBackoffMillis; a 2-second delay
            /// stays 2 seconds here instead of becoming 10.
            /// </summary>
            public Builder SetBackoffCriteria(BackoffPolicy backoffPolicy, TimeSpan backoffDelay)
            {
                _backoffPolicy = backoffPolicy;
                _backoffDelay = backoffDelay;
                return this;
            }

            public Builder SetConstraints(Constraints constraints)
            {
                _constraints = constraints ?? Constraints.None;
                return this;
            }

            public Builder AddTag(string tag)
            {
                _tags.Add(tag);
                return this;
            }

            public OneTimeWorkRequest Build() => new OneTimeWorkRequest(_workerType, _initialDelay, _constraints, _backoffPolicy, _backoffDelay, _tags);
        }
    }

    public class WorkManager : Java.Lang.Object
    {
        static readonly WorkManager sInstance = new WorkManager();

        WorkManager()
        {
        }

        public static WorkManager GetInstance(Context context) => sInstance;

        public IOperation Enqueue(WorkRequest request)
        {
            Device.Schedule(null, request, true);
            return new Operation();
        }

        /// <summary>Keeps the work under its unique name: Replace swaps an existing one, Keep leaves it.</summary>
        public IOperation EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy existingPeriodicWorkPolicy, PeriodicWorkRequest periodicWork)
        {
            // Update gets the same flag as Replace here, whereas WorkManager's Update keeps the
            // existing periodic work and its id and only changes its specification.
            Device.Schedule(uniqueWorkName, periodicWork, existingPeriodicWorkPolicy != ExistingPeriodicWorkPolicy.Keep);
            return new Operation();
        }

        public IOperation EnqueueUniqueWork(string uniqueWorkName, ExistingWorkPolicy existingWorkPolicy, OneTimeWorkRequest work)
        {
            // Append and AppendOrReplace get the same flag as Replace here, whereas WorkManager
            // runs the new work after the existing work with that name instead of dropping the
            // existing work.
            Device.Schedule(uniqueWorkName, work, existingWorkPolicy != ExistingWorkPolicy.Keep);
            return new Operation();
        }

        public IOperation CancelAllWorkByTag(string tag)
        {
            Device.CancelWork(w => w.Tags.Contains(tag));
            return new Operation();
        }

        public IOperation CancelUniqueWork(string uniqueWorkName)
        {
            Device.CancelWork(w => w.UniqueName == uniqueWorkName);
            return new Operation();
        }

        public IOperation CancelWorkById(Guid id)
        {
            Device.CancelWork(w => w.Id == id);
            return new Operation();
        }

        public IOperation CancelAllWork()
        {
            Device.CancelWork(w => true);
            return new Operation();
        }
    }

    public sealed class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(Guid id, IEnumerable<string> tags, int runAttemptCount)
        {
            Id = id;
            Tags = new HashSet<string>(tags ?? Enumerable.Empty<string>());
            RunAttemptCount = runAttemptCount;
        }

        public Guid Id { get; }
        public ICollection<string> Tags { get; }
        public int RunAttemptCount { get; }
    }

    /// <summary>
    /// A subclass that does not derive from Worker runs with the default RunWorkAsync, which always
    /// gives Failure, whereas in WorkManager such a subclass supplies its own startWork.
    /// </summary>
    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context appContext, WorkerParameters workerParams)
        {
            ApplicationContext = appContext ?? throw new ArgumentNullException(nameof(appContext));
            Parameters = workerParams ?? throw new ArgumentNullException(nameof(workerParams));
        }

        protected ListenableWorker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context ApplicationContext { get; }

        internal WorkerParameters Parameters { get; }

        public Guid Id => Parameters.Id;

        public ICollection<string> Tags => Parameters.Tags;

        public int RunAttemptCount => Parameters.RunAttemptCount;

        public bool IsStopped { get; private set; }

        public virtual void OnStopped()
        {
        }

        internal void Stop()
        {
            IsStopped = true;
            OnStopped();
        }

        /// <summary>Runs the work and gives its result (a worker runs DoWork on a background thread).</summary>
        internal virtual Task<Result> RunWorkAsync() => Task.FromResult(Result.InvokeFailure());

        public abstract class Result : Java.Lang.Object
        {
            internal Result()
            {
            }

            public static Result InvokeSuccess() => new Success();

            public static Result InvokeFailure() => new Failure();

            public static Result InvokeRetry() => new Retry();

            public sealed class Success : Result
            {
                public override string ToString() => "Success";
            }

            public sealed class Failure : Result
            {
                public override string ToString() => "Failure";
            }

            public sealed class Retry : Result
            {
                public override string ToString() => "Retry";
            }
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
        }

        protected Worker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The work, run on a background thread.</summary>
        public abstract Result DoWork();

        internal override Task<Result> RunWorkAsync() => Task.Run(DoWork);
    }
}
