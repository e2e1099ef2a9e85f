// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The device's main thread: one thread running a queue of actions with its own SynchronizationContext,
// as Android's main Looper does. Looper.MainLooper, Handler.Post, Activity.RunOnUiThread and View.Post
// all post here. It can tell when it is idle, so the device stand-in can wait for the app to settle.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Android.StandIn
{
    public sealed class MainLoop
    {
        /// <summary>Delayed actions due within this time keep the loop busy unless told otherwise.</summary>
        public static readonly TimeSpan BusyHorizon = TimeSpan.FromSeconds(1);

        static readonly object sCreateLock = new object();
        static MainLoop sMain;

        readonly object _lock = new object();
        readonly Queue<Item> _queue = new Queue<Item>();
        readonly List<Item> _delayed = new List<Item>();
        readonly Thread _thread;
        readonly LoopSynchronizationContext _context;
        bool _running;
        long _executed;
        long _executedWork;

        sealed class Item
        {
            public Action Action;
            public long Due;
            public bool KeepsBusy;
            public object Token;
        }

        MainLoop()
        {
            _context = new LoopSynchronizationContext(this);
            _thread = new Thread(Run) { Name = "main", IsBackground = true };
            _thread.Start();
        }

        /// <summary>The device's one main loop; started on first use.</summary>
        public static MainLoop Main
        {
            get
            {
                if (sMain == null)
                {
                    lock (sCreateLock)
                    {
                        if (sMain == null)
                        {
                            sMain = new MainLoop();
                        }
                    }
                }

                return sMain;
            }
        }

        /// <summary>Starts the main loop if it is not running yet and returns it.</summary>
        public static MainLoop Start() => Main;

        public Thread Thread => _thread;

        public SynchronizationContext SynchronizationContext => _context;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        /// <summary>Number of actions run so far; changes whenever the loop has done something.</summary>
        public long ExecutedCount => Interlocked.Read(ref _executed);

        /// <summary>
        /// Number of actions run that counted as work: everything but the delayed actions posted as not
        /// keeping the loop busy (the repeats of a timer). It stays still while only such timers tick.
        /// </summary>
        public long WorkCount => Interlocked.Read(ref _executedWork);

        /// <summary>Raised on the main thread when a posted action throws. The loop goes on.</summary>
        public event EventHandler<MainLoopExceptionEventArgs> UnhandledException;

        public void Post(Action action) => Post(action, null);

        /// <summary>Posts an action; the token (for example a Handler) lets RemoveCallbacks find it.</summary>
        public void Post(Action action, object token)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (_lock)
            {
                _queue.Enqueue(new Item { Action = action, Token = token, KeepsBusy = true });
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Runs the action after the delay. Delays up to BusyHorizon keep the loop busy.</summary>
        public void PostDelayed(Action action, TimeSpan delay) => PostDelayed(action, delay, delay <= BusyHorizon, null);

        /// <summary>
        /// Runs the action after the delay. keepsBusy tells whether the pending action counts as work
        /// for IsIdle (a repeating timer should pass false).
        /// </summary>
        public void PostDelayed(Action action, TimeSpan delay, bool keepsBusy, object token = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (delay <= TimeSpan.Zero)
            {
                Post(action, token);
                return;
            }

            lock (_lock)
            {
                var item = new Item { Action = action, Due = Now() + (long)delay.TotalMilliseconds, KeepsBusy = keepsBusy, Token = token };
                int index = _delayed.FindIndex(i => i.Due > item.Due);
                if (index < 0)
                {
                    _delayed.Add(item);
                }
                else
                {
                    _delayed.Insert(index, item);
                }

                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Removes pending actions: the given action (any token), or all of a token when action is null.</summary>
        public bool RemoveCallbacks(Action action, object token = null)
        {
            bool Matches(Item item) => (action == null || item.Action == action) && (token == null || Equals(item.Token, token));

            if (action == null && token == null)
            {
                return false;
            }

            lock (_lock)
            {
                int removed = _delayed.RemoveAll(Matches);
                if (_queue.Count > 0)
                {
                    var kept = new List<Item>();
                    while (_queue.Count > 0)
                    {
                        var item = _queue.Dequeue();
                        if (Matches(item))
                        {
                            removed++;
                        }
                        else
                        {
                            kept.Add(item);
                        }
                    }

                    foreach (var item in kept)
                    {
                        _queue.Enqueue(item);
                    }
                }

                Monitor.PulseAll(_lock);
                return removed > 0;
            }
        }

        /// <summary>Runs the action on the main thread and waits for it; exceptions are rethrown to the caller.</summary>
        public void Invoke(Action action)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrentThread)
            {
                return func();
            }

            return InvokeAsync(func).GetAwaiter().GetResult();
        }

        public Task InvokeAsync(Action action)
        {
            return InvokeAsync<object>(() =>
            {
                action();
                return null;
            });
        }

        public Task<T> InvokeAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// True when nothing is queued, nothing runs, and no delayed action that keeps the loop busy
        /// is pending.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                lock (_lock)
                {
                    return IsIdleLocked();
                }
            }
        }

        bool IsIdleLocked()
        {
            if (_running || _queue.Count > 0)
            {
                return false;
            }

            foreach (var item in _delayed)
            {
                if (item.KeepsBusy)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Waits until the loop is idle; false on timeout. Must not be called on the main thread.</summary>
        public bool WaitForIdle(TimeSpan timeout)
        {
            if (IsCurrentThread)
            {
                throw new InvalidOperationException("WaitForIdle cannot be called on the main thread.");
            }

            long end = Now() + (long)timeout.TotalMilliseconds;
            lock (_lock)
            {
                while (!IsIdleLocked())
                {
                    long left = end - Now();
                    if (left <= 0)
                    {
                        return false;
                    }

                    Monitor.Wait(_lock, (int)Math.Min(left, 100));
                }

                return true;
            }
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            while (true)
            {
                Item next;
                lock (_lock)
                {
                    while (true)
                    {
                        long now = Now();
                        while (_delayed.Count > 0 && _delayed[0].Due <= now)
                        {
                            _queue.Enqueue(_delayed[0]);
                            _delayed.RemoveAt(0);
                        }

                        if (_queue.Count > 0)
                        {
                            next = _queue.Dequeue();
                            _running = true;
                            break;
                        }

                        Monitor.PulseAll(_lock);
                        int wait = _delayed.Count > 0 ? (int)Math.Max(1, Math.Min(_delayed[0].Due - now, int.MaxValue)) : Timeout.Infinite;
                        Monitor.Wait(_lock, wait);
                    }
                }

                try
                {
                    next.Action();
                }
                catch (Exception e)
                {
                    Report(e);
                }
                finally
                {
                    // A posted action may have changed the thread's context; the loop keeps its own.
                    SynchronizationContext.SetSynchronizationContext(_context);
                    Interlocked.Increment(ref _executed);
                    if (next.KeepsBusy)
                    {
                        Interlocked.Increment(ref _executedWork);
                    }

                    lock (_lock)
                    {
                        _running = false;
                        Monitor.PulseAll(_lock);
                    }
                }
            }
        }

        void Report(Exception e)
        {
            Device.WriteLog(Android.Util.LogPriority.Error, "AndroidRuntime", "FATAL EXCEPTION: main" + System.Environment.NewLine + e);
            try
            {
                UnhandledException?.Invoke(this, new MainLoopExceptionEventArgs(e));
            }
            catch (Exception inner)
            {
                Device.WriteLog(Android.Util.LogPriority.Error, "AndroidRuntime", "Exception handler failed: " + inner);
            }
        }

        static long Now() => Environment.TickCount64;

        sealed class LoopSynchronizationContext : SynchronizationContext
        {
            readonly MainLoop _loop;

            public LoopSynchronizationContext(MainLoop loop)
            {
                _loop = loop;
            }

            public override void Post(SendOrPostCallback d, object state) => _loop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _loop.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public sealed class MainLoopExceptionEventArgs : EventArgs
    {
        public MainLoopExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
