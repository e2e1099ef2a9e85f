/*
 * Bridges the ViewTreeObserver global layout callback to a .NET event: add the instance to an
 * observer and subscribe to GlobalLayout.
 */
using Android.Runtime;
using Android.Views;
using Java.Interop;
using System;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
    /// <inheritdoc />
    /// <summary>
    /// An IOnGlobalLayoutListener implementation that raises GlobalLayout when OnGlobalLayout() is called.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class XamarinGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// The runtime uses this constructor when it wraps an existing Java object as this type.
        /// </summary>
        public XamarinGlobalLayoutListener(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public XamarinGlobalLayoutListener()
        {
        }

        public event EventHandler<EventArgs> GlobalLayout;
        public void OnGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }
}
