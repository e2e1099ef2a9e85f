// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// CallbackToFutureAdapter: a resolver gets a completer; what the completer is given ends the future (a Task).
using System;
using System.Threading.Tasks;
using Android.Runtime;

namespace AndroidX.Concurrent.Futures
{
    public sealed class CallbackToFutureAdapter : Java.Lang.Object
    {
        CallbackToFutureAdapter()
        {
        }

        /// <summary>Runs the resolver with a new completer and returns the completer's result as a task.</summary>
        internal static Task<Java.Lang.Object> GetFutureTask(IResolver resolver)
        {
            var completer = new Completer();
            completer.Tag = resolver.AttachCompleter(completer);
            return completer.Task;
        }

        public interface IResolver : IJavaObject, Java.Interop.IJavaPeerable
        {
            Java.Lang.Object AttachCompleter(Completer completer);
        }

        public sealed class Completer : Java.Lang.Object
        {
            readonly TaskCompletionSource<Java.Lang.Object> _source = new TaskCompletionSource<Java.Lang.Object>(TaskCreationOptions.RunContinuationsAsynchronously);

            internal Completer()
            {
            }

            internal Task<Java.Lang.Object> Task => _source.Task;

            internal Java.Lang.Object Tag { get; set; }

            public bool Set(Java.Lang.Object value) => _source.TrySetResult(value);

            public bool SetException(Java.Lang.Throwable t) => _source.TrySetException(t);

            public bool SetCancelled() => _source.TrySetCanceled();
        }
    }
}
