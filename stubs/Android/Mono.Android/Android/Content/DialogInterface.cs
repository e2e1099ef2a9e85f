// Part of the Android host stand-in (Mono.Android), written from the app's calls.
using System;
using Android.Runtime;

namespace Android.Content
{
    public interface IDialogInterface : IJavaObject, Java.Interop.IJavaPeerable
    {
        void Cancel();

        void Dismiss();
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        /// <summary>The button (DialogButtonType, as int) or the index of the list item clicked.</summary>
        public int Which { get; }
    }
}
