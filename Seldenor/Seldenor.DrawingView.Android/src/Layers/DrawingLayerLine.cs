/*
 * Draws a plain straight line; the base class handles touches, moves and history, and this class
 * only rebuilds the single path.
 */
using Android.Graphics;

namespace Seldenor.DrawingView.Android.Layers
{
    public class DrawingLayerLine : DrawingLayerLineBase
    {
        public DrawingLayerLine(RectF frame, Color color) : base(frame, color)
        {
        }

        public DrawingLayerLine(RectF frame, PointF startPoint, Color color) : base(frame, startPoint, color)
        {
        }

        protected override void MoveLinePath(PointF startPoint, PointF endPoint)
        {
            Path path1 = new Path();
            path1.MoveTo(startPoint.X, startPoint.Y);
            path1.LineTo(endPoint.X, endPoint.Y);
            path1.Close();

            // As path index 0 it gets the dotted PaintSelection while selected.
            SetDrawingPaths(path1);
        }
    }
}
