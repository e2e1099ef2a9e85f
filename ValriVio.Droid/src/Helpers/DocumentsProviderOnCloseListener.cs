/*
 * Relays a ParcelFileDescriptor close callback to the .NET OnPerformClose event, wrapping the
 * exception Android reports in CloseEventArgs.
 */
using System;
using Android.Runtime;
using Android.OS;
using Java.IO;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
    [MvvmCross.Preserve(AllMembers = true)]
    internal sealed class DocumentsProviderOnCloseListener : Java.Lang.Object, ParcelFileDescriptor.IOnCloseListener
    {
        public event EventHandler<ParcelFileDescriptor.CloseEventArgs> OnPerformClose;
		
        /// <summary>
        /// The runtime uses this constructor when it wraps an existing Java object as this type.
        /// </summary>
        public DocumentsProviderOnCloseListener(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public DocumentsProviderOnCloseListener()
        {
        }

        public void OnClose(IOException ex)
        {
            // Android passes a null exception when the descriptor closed without error.
            OnPerformClose?.Invoke(this, new ParcelFileDescriptor.CloseEventArgs(ex));
        }
    }
}
