/*
 * Lets .NET code complete a CallbackToFutureAdapter future: subscribers to OnAttachCompleter
 * receive the completer and can resolve or fail it later.
 */
using System;
using Android.Runtime;
using AndroidX.Concurrent.Futures;
using Java.Interop;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
    /// <inheritdoc />
    /// <summary>
    /// A CallbackToFutureAdapter.IResolver implementation that raises OnAttachCompleter when AttachCompleter(completer) is called.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class XamarinListenableFuture : Java.Lang.Object, CallbackToFutureAdapter.IResolver
    {
        private readonly Java.Lang.Object _attachCompleterResult;

        public event EventHandler<CallbackToFutureAdapter.Completer> OnAttachCompleter;

        /// <summary>
        /// The adapter calls AttachCompleter while it creates the future, so subscribe before
        /// handing this instance over.
        /// </summary>
        public XamarinListenableFuture(Java.Lang.Object attachCompleterResult)
        {
            _attachCompleterResult = attachCompleterResult;
        }

        protected XamarinListenableFuture(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Java.Lang.Object AttachCompleter(CallbackToFutureAdapter.Completer completer)
        {
            OnAttachCompleter?.Invoke(this, completer);
            // The adapter receives the object given at construction, which is null for instances
            // made from a Java handle.
            return _attachCompleterResult;
        }
    }
}
