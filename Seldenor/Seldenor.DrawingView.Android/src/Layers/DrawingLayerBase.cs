using System;
using System.Collections.Generic;
using Android.Graphics;

namespace Seldenor.DrawingView.Android.Layers
{
    /// <summary>
    /// Base class for all drawing layers (graffiti,line,measurementline,shapes...)
    /// </summary>
    public abstract class DrawingLayerBase
    {
        #region Constants

        /// <summary>
        /// Width of the path drawn.
        /// </summary>
        protected readonly int _DRAWING_PATH_WIDTH = 2;

        /// <summary>
        /// Buffer around the drawing where touch is still valid for it (in DPI).
        /// </summary>
        protected readonly int _DRAWING_BUFFER = 12;

        /// <summary>
        /// The selection animation line dash phase in xml resource
        /// </summary>
        protected readonly string SELECTION_ANIMATION_LINE_DASH_PHASE = "lineDashAnimation";

        #endregion

        #region properties

        /// <summary>
        /// Reference points of the layer, in the drawing component's coordinates. Subclasses rely
        /// on these for hit testing and redraws, and SetFrame rescales them.
        /// </summary>
        protected PointF StartPoint { get; set; }

        protected PointF EndPoint { get; set; }

        protected IList<HistoryEntry> HistoryArray { get; set; }

        private bool _isSelected = false;

        public virtual bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
            }
        }

        public Paint Paint { get; }

        private RectF _frame;

        /// <summary>
        /// False until an end point has been set. A layer built with only a start point has no end
        /// yet.
        /// </summary>
        public bool HasEndPoint => EndPoint != null;

        public virtual Color Color
        {
            get => Paint.Color;
            set => Paint.Color = value;
        }

        public RectF Frame
        {
            get => _frame;
            set => SetFrame(value, false);
        }

        public float DrawingBuffer { get; }

        #endregion

        protected DrawingLayerBase(RectF frame, Color color)
        {
            _frame = frame;
            Paint = CreatePaint(color);
            // The touch tolerance is converted from dp once, so hit tests compare pixel distances
            // on any screen density.
            DrawingBuffer = _DRAWING_BUFFER.DpToPixels();
            HistoryArray = new List<HistoryEntry>();
        }

        protected DrawingLayerBase(RectF frame, PointF startPoint, Color color) : this(frame, color)
        {
            StartPoint = startPoint;
        }

        /// <summary>
        /// Deal with updating the various points day on the old and new frame
        /// </summary>
        /// <param name="value">The new frame for the drawing, coordinates are from the Drawing UI Component</param>
        /// <param name="allowDrawingUpscale">Whether or not we allow the drawing to scale inside the drawing component</param>
        public virtual void SetFrame(RectF value, bool allowDrawingUpscale)
        {
            // Calculate the current scaling
            RectF oldFrame = Frame;

            // The new frame is stored before the empty check, so the first frame ever assigned is
            // kept without rescaling anything.
            _frame = value;

            // With no previous size there is no ratio to compute, so the points stay as they are.
            if (oldFrame.IsEmpty)
            {
                return;
            }

            // Each axis scales on its own. For example, a frame going from 100x50 to 200x50 gives
            // a horizontal scale of 2 and a vertical scale of 1.
            float scaleHorizontal = value.Width() / oldFrame.Width();
            float scaleVertical = value.Height() / oldFrame.Height();

            if (StartPoint != null)
            {
                StartPoint = new PointF(StartPoint.X * scaleHorizontal, StartPoint.Y * scaleVertical);
            }

            if (EndPoint != null)
            {
                EndPoint = new PointF(EndPoint.X * scaleHorizontal, EndPoint.Y * scaleVertical);
            }

            // Every history entry is rescaled as well, so undo returns to positions that match the
            // new frame.
            List<HistoryEntry> entries = new List<HistoryEntry>(HistoryArray.Count);

            foreach (HistoryEntry entry in HistoryArray)
            {
                PointF startPoint = entry.StartPoint;
                PointF endPoint = entry.EndPoint;

                // The entry's own PointF objects are changed in place and then assigned back to
                // the entry.
                startPoint.X = startPoint.X * scaleHorizontal;
                startPoint.Y = startPoint.Y * scaleVertical;

                endPoint.X = endPoint.X * scaleHorizontal;
                endPoint.Y = endPoint.Y * scaleVertical;

                entry.StartPoint = startPoint;
                entry.EndPoint = endPoint;

                entries.Add(entry);
            }

            HistoryArray = entries;
        }

        /// <summary>
        /// Allows you to change end point and saves it to history
        /// </summary>
        /// <param name="endPoint">The new endpoint</param>
        public abstract void ChangeEndPoint(PointF endPoint);

        /// <summary>
        /// Allows you to move the drawing after touch.
        /// </summary>
        /// <param name="type">The type of touch on the drawing.</param>
        /// <param name="originalPoint">The original point serviced for that drawing.</param>
        /// <param name="newPoint">The new point where the person wants to move the drawing</param>
        public abstract void MoveDrawing(DrawingTouch type, PointF originalPoint, PointF newPoint);

        /// <summary>
        /// Allows you to draw to Canvas
        /// </summary>
        /// <param name="canvas">Canvas where to draw</param>
        public abstract void OnDraw(Canvas canvas);

        /// <summary>
        /// Save the current drawing to history.
        /// </summary>
        public abstract void SaveToHistory();

        /// <summary>
        /// Undo the current drawing to history.
        /// </summary>
        /// <returns>Whether should hide since the history is now empty</returns>
        public abstract bool UndoUntilHidden();

        /// <summary>
        /// Whether the point touches the drawing, or whether we should keep looking elsewhere.
        /// </summary>
        /// <param name="point">The point that is being touched</param>
        /// <returns>The type of touch that is being made</returns>
        public abstract DrawingTouch IsInsideShape(PointF point);

        /// <summary>
        /// Allows you to create a new paint object for a layer.
        /// </summary>
        /// <param name="color">The color of the drawing</param>
        /// <returns>The new paint object</returns>
        protected abstract Paint CreatePaint(Color color);

        /// <summary>
        /// Calculates the distance between two points.
        /// </summary>
        /// <param name="startPoint">First point</param>
        /// <param name="endPoint">Second point</param>
        /// <returns>The distance between the two points.</returns>
        protected float DistanceBetweenPoints(PointF startPoint, PointF endPoint)
        {
            // Euclidean distance. For example, (0,0) to (3,4) gives 5.
            var difxSquared = (endPoint.X - startPoint.X) * (endPoint.X - startPoint.X);
            var difySquared = (endPoint.Y - startPoint.Y) * (endPoint.Y - startPoint.Y);

            return (float)System.Math.Sqrt(difxSquared + difySquared);
        }
    }
}
