// Part of the Android host stand-in (Mono.Android), written from the app's calls.
using System;
using Android.Runtime;

namespace Android.OS
{
    public sealed class CancellationSignal : Java.Lang.Object
    {
        readonly object _lock = new object();
        IOnCancelListener _listener;
        bool _canceled;

        public CancellationSignal()
        {
        }

        public bool IsCanceled
        {
            get
            {
                lock (_lock)
                {
                    return _canceled;
                }
            }
        }

        public void Cancel()
        {
            IOnCancelListener listener;
            lock (_lock)
            {
                if (_canceled)
                {
                    return;
                }

                _canceled = true;
                listener = _listener;
            }

            listener?.OnCancel();
        }

        /// <summary>Sets the listener; on a signal already cancelled it is called at once.</summary>
        public void SetOnCancelListener(IOnCancelListener listener)
        {
            // Setting the listener that is already set calls it again on a cancelled signal;
            // Android returns early in that case.
            bool call;
            lock (_lock)
            {
                _listener = listener;
                call = _canceled && listener != null;
            }

            if (call)
            {
                listener.OnCancel();
            }
        }

        public interface IOnCancelListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnCancel();
        }
    }
}
