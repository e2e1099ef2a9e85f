/*
 * Turns GestureDetector callbacks into Tap and DoubleTap events, and reports a gesture as handled
 * only when a handler exists for it. Tap fires from the confirmed single tap, which the detector
 * reports only after it has ruled out a double tap.
 */
using System;
using Android.Views;
using Java.Interop;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
    public sealed class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        public event EventHandler<EventArgs> Tap;
        public event EventHandler<EventArgs> DoubleTap;

        public override bool OnSingleTapUp(MotionEvent e)
        {
            return DoubleTap == null && Tap != null;
        }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            Tap?.Invoke(this, EventArgs.Empty);
            return Tap != null;
        }

        public override bool OnDoubleTap(MotionEvent e)
        {
            DoubleTap?.Invoke(this, EventArgs.Empty);
            return DoubleTap != null;
        }
    }
}
