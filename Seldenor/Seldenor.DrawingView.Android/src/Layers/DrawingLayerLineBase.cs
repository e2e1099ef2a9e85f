/*
 * Shared logic for layers defined by a start and an end point. Each point change in this class
 * goes through ChangeStartEndPoints or ends in MoveLinePath, where the subclass rebuilds its paths
 * and hands them to SetDrawingPaths for OnDraw. IsInsideShape sorts a touch into Start, End,
 * Middle or No, and MoveDrawing then moves one end or the whole line. History entries hold both
 * points, and undo restores the previous pair.
 */
using Android.Graphics;

namespace Seldenor.DrawingView.Android.Layers
{
    public abstract class DrawingLayerLineBase : DrawingLayerBase
    {
        /// <summary>
        /// Null until the first MoveLinePath; OnDraw draws nothing until then.
        /// </summary>
        private Path[] _paths;

        protected abstract void MoveLinePath(PointF startPoint, PointF endPoint);

        public float LineWidth
        {
            get => Paint.StrokeWidth;
            set => Paint.StrokeWidth = value;
        }

        public Paint PaintSelection { get; }

        public override Color Color
        {
            get => base.Color;
            set => base.Color = PaintSelection.Color = value;
        }

        protected DrawingLayerLineBase(RectF frame, Color color) : this(frame, null, color)
        {
        }

        protected DrawingLayerLineBase(RectF frame, PointF startPoint, Color color) : base(frame, startPoint, color)
        {
            LineWidth = _DRAWING_PATH_WIDTH.DpToPixels();
            // Copied after LineWidth is set, so the selection paint starts with the same width,
            // style and color.
            PaintSelection = new Paint(Paint);

            int radius = 1.DpToPixels();
            Path circle = new Path();
            circle.AddCircle(0f, 0f, radius, Path.Direction.Ccw);

            // A small circle is stamped along the path instead of a solid stroke. The stamps are
            // radius × 4.DpToPixels() apart, so return values of 2 and 8 put them 16 px apart.
            PaintSelection.SetPathEffect(new PathDashPathEffect(circle, (float)(radius * 4.DpToPixels()), 0, PathDashPathEffect.Style.Rotate));
        }

        public override void OnDraw(Canvas canvas)
        {
            if (_paths == null)
            {
                return;
            }

            for (var i = 0; i < _paths.Length; i++)
            {
                // Only the first path switches to the dotted paint; in the subclasses shown that
                // is the line itself, while arrow or crossbar paths stay in Paint.
                canvas.DrawPath(_paths[i], i == 0 && IsSelected ? PaintSelection : Paint);
            }
        }

        public override void SaveToHistory()
        {
            HistoryEntry newEntry = new HistoryEntry()
            {
                StartPoint = StartPoint,
                EndPoint = EndPoint
            };

            HistoryArray.Add(newEntry);
        }

        public override bool UndoUntilHidden()
        {
            if (HistoryArray.Count > 1)
            {
                // Restores the second-to-last entry and drops the last; with one entry or none the
                // line stays as it is and true is returned.
                var entry = HistoryArray[HistoryArray.Count - 2];

                StartPoint = entry.StartPoint;
                EndPoint = entry.EndPoint;

                HistoryArray.RemoveAt(HistoryArray.Count - 1);
                MoveLinePath(StartPoint, EndPoint);

                return false;
            }
            else
            {
                return true;
            }
        }

        public override DrawingTouch IsInsideShape(PointF point)
        {
            float totalDistance = DistanceBetweenPoints(point, StartPoint) + DistanceBetweenPoints(point, EndPoint);
            float originalDistance = DistanceBetweenPoints(StartPoint, EndPoint);

            // This is an ellipse test: the distances to both ends exceed the segment length by at
            // most DrawingBuffer only near the line. Example with ends (0,0) and (100,0) and a
            // buffer of 12: at (10,0) the nearer end is 10 away, so Start; at (50,5) the excess is
            // about 0.5 and both ends are about 50 away, so Middle.
            if (totalDistance - originalDistance <= DrawingBuffer || // Within the drawing buffer
                DistanceBetweenPoints(point, StartPoint) <= DrawingBuffer || // Within the start point
                DistanceBetweenPoints(point, EndPoint) <= DrawingBuffer) // Within the end point
            {
                var segmentDistance = System.Math.Min(DistanceBetweenPoints(point, StartPoint), DistanceBetweenPoints(point, EndPoint));

                // True only when segmentDistance is at most 2 × DrawingBuffer; on a tie between
                // the two ends, Start wins because it is tested first.
                if (System.Math.Abs(System.Math.Min(segmentDistance, 2 * DrawingBuffer) - segmentDistance) < float.Epsilon)
                {
                    if (System.Math.Abs(segmentDistance - DistanceBetweenPoints(point, StartPoint)) < float.Epsilon)
                    {
                        return DrawingTouch.Start;
                    }
                    else if (System.Math.Abs(segmentDistance - DistanceBetweenPoints(point, EndPoint)) < float.Epsilon)
                    {
                        return DrawingTouch.End;
                    }
                }
                else
                {
                    return DrawingTouch.Middle;
                }
            }
            return DrawingTouch.No;
        }

        public override void ChangeEndPoint(PointF endPoint)
        {
            ChangeStartEndPoints(StartPoint, endPoint, IsSelected);
        }

        protected void ChangeStartEndPoints(PointF startPoint, PointF endPoint, bool isSelected)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            IsSelected = isSelected;

            MoveLinePath(startPoint, endPoint);
        }

        public override void MoveDrawing(DrawingTouch type, PointF originalPoint, PointF newPoint)
        {
            switch (type)
            {
                case DrawingTouch.Start:
                    ChangeStartEndPoints(newPoint, EndPoint, IsSelected);
                    break;
                case DrawingTouch.Middle:
                    // Middle shifts both ends by the finger's movement since originalPoint; Start
                    // and End put only that end at newPoint.
                    MovePathWithPreviousPoint(originalPoint, newPoint);
                    break;
                case DrawingTouch.End:
                    ChangeEndPoint(newPoint);
                    break;
            }
        }

        public override void SetFrame(RectF value, bool allowDrawingUpscale)
        {
            // Calculate the current scaling
            RectF oldFrame = Frame;

            // An empty frame has no size to scale from, so the method returns before anything
            // changes.
            if (oldFrame.IsEmpty)
            {
                return;
            }

            if (allowDrawingUpscale)
            {
                // Only the horizontal scale is applied: a frame going from 200 to 400 wide doubles
                // the width.
                LineWidth *= (value.Width() / oldFrame.Width());
            }

            base.SetFrame(value, allowDrawingUpscale);
            // Rebuilds the paths from the points the base call just scaled.
            ChangeStartEndPoints(StartPoint, EndPoint, IsSelected);
        }

        protected override Paint CreatePaint(Color color)
        {
            Paint paint = new Paint(PaintFlags.AntiAlias);
            paint.SetStyle(Paint.Style.FillAndStroke);
            paint.AntiAlias = true;
            paint.Color = color;

            return paint;
        }

        protected void SetDrawingPaths(params Path[] paths)
        {
            _paths = paths;
        }

        protected void MovePathWithPreviousPoint(PointF previousPoint, PointF currentPoint)
        {
            PointF startPoint = new PointF(StartPoint.X + currentPoint.X - previousPoint.X, StartPoint.Y + currentPoint.Y - previousPoint.Y);
            PointF endPoint = new PointF(EndPoint.X + currentPoint.X - previousPoint.X, EndPoint.Y + currentPoint.Y - previousPoint.Y);

            ChangeStartEndPoints(startPoint, endPoint, IsSelected);
        }

        /// <summary>
        /// The direction from the first point to the second, from Math.Atan2, in radians between -π
        /// and π.
        /// </summary>
        protected float AngleWithFirstPoint(PointF firstPoint, PointF secondPoint)
        {
            float dx = secondPoint.X - firstPoint.X;
            return (float)System.Math.Atan2(secondPoint.Y - firstPoint.Y, dx);
        }

        /// <summary>
        /// Returns an angle in [0, π] that depends only on the slope. Example: dx = 3, dy = -3
        /// gives π/4, and dx = 3, dy = 3 gives 3π/4 because the signs match. The ruler line uses it
        /// to set its crossbars square to the line.
        /// </summary>
        protected float AngleEndWithFirstPoint(PointF firstPoint, PointF secondPoint)
        {
            float dx = secondPoint.X - firstPoint.X;
            float dy = secondPoint.Y - firstPoint.Y;

            float angle = (float)System.Math.Atan2(System.Math.Abs(dy), System.Math.Abs(dx));

            if (dx * dy > 0)
            {
                return (float)(System.Math.PI - angle);
            }
            else
            {
                return angle;
            }
        }
    }
}
