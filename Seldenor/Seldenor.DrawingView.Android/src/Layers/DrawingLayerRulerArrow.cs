/*
 * Arrow layer built on DrawingLayerArrow. MoveLinePath draws the straight line plus two paths from
 * the inherited CreateArrowWithStartPoint, called once with the points swapped so each end gets
 * one. CreateRulerArrowWithStartPoint builds a variant with a gap at the midpoint.
 */
using System;
using Android.Graphics;

namespace Seldenor.DrawingView.Android.Layers
{
    public class DrawingLayerRulerArrow : DrawingLayerArrow
    {
        public DrawingLayerRulerArrow(RectF frame, Color color) : base(frame, color)
        {
        }

        public DrawingLayerRulerArrow(RectF frame, PointF startPoint, Color color) : base(frame, startPoint, color)
        {
        }

        protected override void MoveLinePath(PointF startPoint, PointF endPoint)
        {
            Path path1 = new Path();
            path1.MoveTo(startPoint.X, startPoint.Y);
            path1.LineTo(endPoint.X, endPoint.Y);
            path1.Close();

            // The line comes first, so only it takes the dotted selection paint.
            SetDrawingPaths(path1,
                            CreateArrowWithStartPoint(endPoint, startPoint),
                            CreateArrowWithStartPoint(startPoint, endPoint));
        }

        protected Path CreateRulerArrowWithStartPoint(PointF startPoint, PointF endPoint, float length)
        {
            float angle = AngleWithFirstPoint(startPoint, endPoint);

            // Middle point of arrow: m
            PointF m = new PointF((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

            // Two points aligned with middle point
            float mX = (float)(length * Math.Cos(angle));
            float mY = (float)(length * Math.Sin(angle));

            // Example: start (0,0), end (100,0) and length 10 give m = (50,0) and gap ends (40,0)
            // and (60,0). Each outer point connects to its nearer gap end, and each gap end gets
            // an arrow built from it toward that outer point.
            PointF arrowRulerPointStart = new PointF(m.X - mX, m.Y - mY);
            PointF arrowRulerPointEnd = new PointF(m.X + mX, m.Y + mY);

            Path resultRulerPath = new Path();
            resultRulerPath.SetFillType(Path.FillType.EvenOdd);

            resultRulerPath.MoveTo(startPoint.X, startPoint.Y);
            resultRulerPath.LineTo(arrowRulerPointStart.X, arrowRulerPointStart.Y);

            resultRulerPath.MoveTo(arrowRulerPointEnd.X, arrowRulerPointEnd.Y);
            resultRulerPath.LineTo(endPoint.X, endPoint.Y);

            resultRulerPath.MoveTo(arrowRulerPointStart.X, arrowRulerPointStart.Y);
            resultRulerPath.AddPath(CreateArrowWithStartPoint(arrowRulerPointStart, startPoint));

            resultRulerPath.MoveTo(arrowRulerPointEnd.X, arrowRulerPointEnd.Y);
            resultRulerPath.AddPath(CreateArrowWithStartPoint(arrowRulerPointEnd, endPoint));

            return resultRulerPath;
        }
    }
}
