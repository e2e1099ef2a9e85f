/*
 * Draws a measuring line with a short crossbar at each end. MoveLinePath passes a length of 0, so
 * the line runs unbroken through its midpoint; a larger length would cut a gap of twice that size
 * around the middle. Each crossbar reaches PointArrowMultiplier, five times LineWidth, to each
 * side of the line.
 */
using System;
using Android.Graphics;

namespace Seldenor.DrawingView.Android.Layers
{
    public class DrawingLayerRulerLine : DrawingLayerLineBase
    {
        #region Properties

        protected float PointArrowMultiplier { get => LineWidth * 5f; }

        #endregion

        public DrawingLayerRulerLine(RectF frame, Color color) : base(frame, color)
        {
        }

        public DrawingLayerRulerLine(RectF frame, PointF startPoint, Color color) : base(frame, startPoint, color)
        {
        }

        protected override void MoveLinePath(PointF startPoint, PointF endPoint)
        {
            SetDrawingPaths(CreateRulerLinePathWithEndPoint(endPoint, startPoint, 0));
        }

        protected Path CreateRulerLinePathWithEndPoint(PointF endPoint, PointF startPoint, float length)
        {
            Path resultRulerPath = new Path();

            resultRulerPath.MoveTo(startPoint.X, startPoint.Y);

            float angle = AngleWithFirstPoint(startPoint, endPoint);

            // Middle point of line: m
            PointF m = new PointF((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

            // Two points aligned with middle point
            float mX = (float)(length * Math.Cos(angle));
            float mY = (float)(length * Math.Sin(angle));

            PointF midPointA = new PointF(m.X - mX, m.Y - mY);
            PointF midPointB = new PointF(m.X + mX, m.Y + mY);

            resultRulerPath.LineTo(midPointA.X, midPointA.Y);
            resultRulerPath.MoveTo(midPointB.X, midPointB.Y);
            resultRulerPath.LineTo(endPoint.X, endPoint.Y);

            // The pen returns to the end point so the crossbar is drawn from it to extremiteA and
            // then across to extremiteB.
            resultRulerPath.MoveTo(endPoint.X, endPoint.Y);

            // With this angle, (sin, cos) points square to the line, so extremiteA and extremiteB
            // sit on either side of the end point.
            angle = AngleEndWithFirstPoint(startPoint, endPoint);

            // Point extremities
            PointF extremiteA = new PointF(endPoint.X + PointArrowMultiplier * (float)Math.Sin(angle),
                                           endPoint.Y + PointArrowMultiplier * (float)Math.Cos(angle));

            PointF extremiteB = new PointF(endPoint.X - PointArrowMultiplier * (float)Math.Sin(angle),
                                           endPoint.Y - PointArrowMultiplier * (float)Math.Cos(angle));

            resultRulerPath.LineTo(extremiteA.X, extremiteA.Y);
            resultRulerPath.LineTo(extremiteB.X, extremiteB.Y);

            // Subtracting the line's vector moves the same crossbar to the start point. Example:
            // start (0,0), end (100,0), LineWidth 2 give crossbars from (100,10) to (100,-10) and
            // from (0,10) to (0,-10).
            PointF extremiteArrow = new PointF(extremiteA.X - (endPoint.X - startPoint.X),
                                               extremiteA.Y - (endPoint.Y - startPoint.Y));

            PointF extremiteBrrow = new PointF(extremiteB.X - (endPoint.X - startPoint.X),
                                               extremiteB.Y - (endPoint.Y - startPoint.Y));

            resultRulerPath.MoveTo(extremiteArrow.X, extremiteArrow.Y);
            resultRulerPath.LineTo(extremiteBrrow.X, extremiteBrrow.Y);

            resultRulerPath.Close();

            return resultRulerPath;
        }
    }
}
