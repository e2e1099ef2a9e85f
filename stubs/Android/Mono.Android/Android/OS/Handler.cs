// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The device has one looper, the main one (Android.StandIn.MainLoop); handlers post to it.
using System;
using System.Threading;
using Android.StandIn;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        static Looper sMain;

        readonly MainLoop _loop;

        Looper(MainLoop loop)
        {
            _loop = loop;
        }

        public static Looper MainLooper => sMain ?? (sMain = new Looper(MainLoop.Main));

        /// <summary>The main looper on the main thread; null on any other thread (none has a looper).</summary>
        public static Looper MyLooper() => MainLoop.Main.IsCurrentThread ? MainLooper : null;

        public Thread Thread => _loop.Thread;

        public bool IsCurrentThread => _loop.IsCurrentThread;

        internal MainLoop Loop => _loop;
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;

        /// <summary>A handler on the calling thread's looper; the main one (the only one there is).</summary>
        public Handler() : this(Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            _looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public Looper Looper => _looper;

        public bool Post(Action action)
        {
            _looper.Loop.Post(action, this);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            _looper.Loop.PostDelayed(action, TimeSpan.FromMilliseconds(Math.Max(0, delayMillis)), delayMillis <= MainLoop.BusyHorizon.TotalMilliseconds, this);
            return true;
        }

        public void RemoveCallbacks(Action action) => _looper.Loop.RemoveCallbacks(action, this);

        /// <summary>Removes every pending action of this handler (token null), as on Android.</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => _looper.Loop.RemoveCallbacks(null, this);
    }
}
