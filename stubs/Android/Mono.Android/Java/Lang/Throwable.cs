// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Java exceptions are .NET exceptions here (Throwable derives from System.Exception), so they are thrown,
// caught and logged like any other.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Throwable : System.Exception, IJavaObject
    {
        readonly Object _peer = new Object();

        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }

        public Throwable(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public IntPtr Handle => _peer.Handle;

        public virtual string LocalizedMessage => Message;

        public Throwable Cause => InnerException as Throwable;

        public void Dispose() => _peer.Dispose();
    }

    public class IllegalStateException : Throwable
    {
        public IllegalStateException()
        {
        }

        public IllegalStateException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : Throwable
    {
        public IllegalArgumentException()
        {
        }

        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public class UnsupportedOperationException : Throwable
    {
        public UnsupportedOperationException()
        {
        }

        public UnsupportedOperationException(string message) : base(message)
        {
        }
    }
}
