/*
 * Turns drag gestures on the splitter into grid resizes. Each move reports the distance since the
 * previous touch event to GridSplitter.UpdateGrid, converted with FromPixels; for example, a Down
 * at raw X 100 followed by a Move to 130 passes the converted value of 30 pixels. Every touch
 * event is consumed, so the moves keep arriving.
 */
using System;
using Android.Content;
using Android.Views;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValriVio.UI.Views;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ValriVio.UI.Views.GridSplitter), typeof(ValriVio.Droid.Renderers.GridSplitterRenderer))]

namespace ValriVio.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class GridSplitterRenderer : VisualElementRenderer<GridSplitter>
    {
        public GridSplitterRenderer( Context context ) : base(context)
        {
        }

        private Point _lastPoint;

        public override bool OnTouchEvent( MotionEvent e )
        {
            switch(e.Action)
            {
                case MotionEventActions.Down:
                    _lastPoint = new Point(e.RawX, e.RawY);
                    break;

                case MotionEventActions.Move:

                    Element.UpdateGrid(Context.FromPixels(e.RawX - _lastPoint.X), Context.FromPixels(e.RawY - _lastPoint.Y));
                    _lastPoint = new Point(e.RawX, e.RawY);
                    break;
            }

            return true;
        }
    }
}
