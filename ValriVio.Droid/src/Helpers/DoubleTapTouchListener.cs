/*
 * Feeds every touch event on a view into a GestureDetector and exposes the detector's single-tap
 * and double-tap results as .NET events. The Tap and DoubleTap accessors pass subscriptions
 * straight to the GestureListener that the detector drives, and that listener decides when each
 * event fires.
 */
using System;
using Android.Content;
using Android.Views;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
    [Preserve(AllMembers = true)]
    public class DoubleTapTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        private GestureDetector _gestureDetector;
        private GestureListener _gestureListener;

        public event EventHandler<EventArgs> Tap
        {
            add => _gestureListener.Tap += value;
            remove => _gestureListener.Tap -= value;
        }

        public event EventHandler<EventArgs> DoubleTap
        {
            add => _gestureListener.DoubleTap += value;
            remove => _gestureListener.DoubleTap -= value;
        }

        
        /// <summary>
        /// The runtime uses this constructor when it wraps an existing Java object; this path
        /// creates no detector and no listener.
        /// </summary>
        public DoubleTapTouchListener(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public DoubleTapTouchListener(Context context)
        {
            _gestureListener = new GestureListener();
            _gestureDetector = new GestureDetector(context, _gestureListener);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // Returning false leaves the event unconsumed, so the view's own touch handling still
            // runs alongside gesture detection.
            _gestureDetector.OnTouchEvent(e);
            //Returning false so that keyboard commands still work
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _gestureDetector = null;
                _gestureListener = null;
            }

            base.Dispose(disposing);
        }
    }
}
