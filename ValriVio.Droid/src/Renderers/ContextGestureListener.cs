/*
 * Raises Flinged for every fling gesture before the default handling, and returns the base
 * SimpleOnGestureListener result, so subscribers hear flings without the gesture being reported as
 * consumed.
 */
using Android.Content;
using Android.Views;
using Java.Lang;
using MvvmCross;
using Exception = System.Exception;
using Math = System.Math;

namespace ValriVio.Droid.Renderers
{
    internal class ContextGestureListener : GestureDetector.SimpleOnGestureListener
    {
        public override bool OnFling( MotionEvent e1 , MotionEvent e2 , float velocityX , float velocityY )
        {
            Flinged?.Invoke();
            return base.OnFling(e1, e2, velocityX, velocityY);
        }

        internal event System.Action Flinged;
    }
}
