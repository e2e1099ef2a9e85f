/*
 * Draws a freehand stroke that is held twice: as a Path for drawing and as PointArray for hit
 * tests, moves and rescaling. Each ChangeEndPoint copies the path, adds a straight segment to the
 * new point and appends that point, so the two stay in step. MoveExistingGraffiti offsets both by
 * one vector, and SetFrame rebuilds both by replaying the scaled points in order. A history entry
 * keeps only the first point and the current EndPoint, so undo can shift the whole stroke but
 * cannot remove segments.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;

namespace Seldenor.DrawingView.Android.Layers
{
    public class DrawingLayerGraffiti : DrawingLayerBase
    {
        private Path _path;
        /// <summary>
        /// Starts with the start point and is only appended to or rebuilt with the same count, so
        /// the reads of index 0 below always find a point.
        /// </summary>
        protected IList<PointF> PointArray { get; set; }

        /// <summary>
        /// Selecting gives a dash of 3 dp drawn, 3 dp skipped; deselecting clears the effect.
        /// ChangeStartEndPoints reassigns this for every segment.
        /// </summary>
        public override bool IsSelected
        {
            get => base.IsSelected;
            set
            {
                base.IsSelected = value;

                if (value)
                {
                    Paint.SetPathEffect(new DashPathEffect(new float[] {
                        3.DpToPixels(),
                        3.DpToPixels()
                    }, 0));
                }
                else
                {
                    Paint.SetPathEffect(null);
                }
            }
        }

        public DrawingLayerGraffiti(RectF frame, PointF startPoint, Color color) : base(frame, startPoint, color)
        {
            _path = CreateNewPath();
            _path.MoveTo(startPoint.X, startPoint.Y);

            PointArray = new List<PointF>();
            PointArray.Add(startPoint);
        }

        public override void OnDraw(Canvas canvas)
        {
            if (_path != null)
            {
                canvas.DrawPath(_path, Paint);
            }
        }

        public override void SaveToHistory()
        {
            // EndPoint is null until ChangeEndPoint has run once.
            HistoryEntry newEntry = new HistoryEntry()
            {
                StartPoint = PointArray[0],
                EndPoint = EndPoint
            };

            HistoryArray.Add(newEntry);
        }

        public override bool UndoUntilHidden()
        {
            if (HistoryArray.Count > 1)
            {
                // Example: entries [A, B, C] restore B's points and leave [A, B]; with one entry
                // or none nothing changes and true is returned.
                var entry = HistoryArray[HistoryArray.Count - 2];
                StartPoint = entry.StartPoint;
                EndPoint = entry.EndPoint;

                // The move below resets StartPoint and EndPoint from the moved point list, so
                // EndPoint ends as the stroke's last point, not the restored entry's EndPoint.
                HistoryArray.RemoveAt(HistoryArray.Count - 1);
                // Offsets the path and points by the vector from the current first point to the
                // restored start.
                MoveExistingGraffiti(PointArray[0], StartPoint);

                return false;
            }
            else
            {
                return true;
            }
        }

        public override DrawingTouch IsInsideShape(PointF point)
        {
            DrawingTouch result = DrawingTouch.No;
            // Every point is checked, and any point within DrawingBuffer gives Start; this layer
            // never reports Middle or End, and MoveDrawing ignores the type.
            foreach (PointF p in PointArray)
            {
                if (DistanceBetweenPoints(p, point) < DrawingBuffer)
                {
                    result = DrawingTouch.Start;
                }
            }

            return result;
        }

        public override void ChangeEndPoint(PointF endPoint)
        {
            ChangeStartEndPoints(StartPoint, endPoint, IsSelected);
        }

        public override void MoveDrawing(DrawingTouch type, PointF originalPoint, PointF newPoint)
        {
            MoveExistingGraffiti(originalPoint, newPoint);
        }

        protected override Paint CreatePaint(Color color)
        {
            Paint paint = new Paint(PaintFlags.AntiAlias);
            paint.SetStyle(Paint.Style.Stroke);
            paint.AntiAlias = true;
            paint.Color = color;
            return paint;
        }

        public override void SetFrame(RectF value, bool allowDrawingUpscale)
        {
            // Calculate the current scaling
            RectF oldFrame = Frame;

            // The base scales the points and history and stores the new frame; its own early
            // return does not end this method, so the empty check is repeated.
            base.SetFrame(value, allowDrawingUpscale);

            if (oldFrame.IsEmpty)
            {
                return;
            }

            float scaleHorizontal = value.Width() / oldFrame.Width();
            float scaleVertical = value.Height() / oldFrame.Height();

            var points = PointArray;

            // Example: a frame going from 100 to 200 wide at the same height moves (10, 20) to
            // (20, 20).
            PointF firstPoint = points[0];

            _path = CreateNewPath();
            _path.MoveTo(firstPoint.X * scaleHorizontal, firstPoint.Y * scaleVertical);

            var list = new List<PointF>();
            list.Add(new PointF(firstPoint.X * scaleHorizontal, firstPoint.Y * scaleVertical));

            // Each replayed segment appends its scaled end, so the list regains its count; with
            // two or more points, StartPoint ends as the second-to-last point and EndPoint as the
            // last.
            PointArray = list;

            if (points.Count > 1)
            {
                for (var i = 1; i < points.Count; i++)
                {
                    var startPoint = points[i - 1];
                    var endPoint = points[i];

                    ChangeStartEndPoints(new PointF(startPoint.X * scaleHorizontal, startPoint.Y * scaleVertical),
                                     new PointF(endPoint.X * scaleHorizontal, endPoint.Y * scaleVertical), IsSelected);
                }
            }
        }

        protected Path CreateNewPath()
        {
            return new Path();
        }

        protected void ChangeStartEndPoints(PointF startPoint, PointF endPoint, bool isSelected)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            IsSelected = isSelected;

            // The path is copied and extended, not changed in place; the trailing MoveTo leaves
            // the pen at the new point for the next segment.
            Path newPath = new Path(_path);
            newPath.LineTo(endPoint.X, endPoint.Y);
            newPath.MoveTo(endPoint.X, endPoint.Y);
            _path = newPath;

            PointArray.Add(endPoint);
        }

        /// <summary>
        /// Moves the graffiti by the offset between the two points
        /// </summary>
        /// <param name="originalPoint">The point the move starts from</param>
        /// <param name="newPoint">The point the move ends at</param>
        protected void MoveExistingGraffiti(PointF originalPoint, PointF newPoint)
        {
            var generatedPath = new Path(_path);
            // Example: a move from (10, 10) to (15, 30) shifts the path and every point by (5,
            // 20).
            generatedPath.Offset(newPoint.X - originalPoint.X, newPoint.Y - originalPoint.Y);
            _path = generatedPath;

            var list = new List<PointF>();

            foreach (PointF point in PointArray)
            {
                var moved = new PointF(point.X + newPoint.X - originalPoint.X, point.Y + newPoint.Y - originalPoint.Y);
                list.Add(moved);
            }

            // These are read from the moved list, so they hold the positions from
            // after the move.
            StartPoint = list.First();
            EndPoint = list.Last();

            PointArray = list;
        }
    }
}
