/*
 * Draws a text label along the line from StartPoint to EndPoint. The text starts at StartPoint, is
 * turned to the line's angle and is sized so its width equals the line's length. UpdateTextDrawing
 * turns the points and text into the font size, _textAngleRad and the unrotated box _area; point,
 * text, undo and frame changes call it. Drawing and hit tests both use that box, rotated around
 * StartPoint. History holds TextHistoryEntry objects that also keep the text.
 */
using System;
using Android.Graphics;

namespace Seldenor.DrawingView.Android.Layers
{
    public class DrawingLayerText : DrawingLayerBase, ITextDrawable
    {
        #region Constants

        private string DefaultFontName => "Helvetica-Bold";

        private readonly float DefaultFontSize = 48;

        #endregion

        private Paint _backgroundSelectionPaint;
        /// <summary>
        /// Text box in unrotated space, with StartPoint at the bottom-left; null until
        /// UpdateTextDrawing has run with both points and text.
        /// </summary>
        private RectF _area;

        private float _textAngleRad;

        #region Properties

        /// <summary>
        /// Made by CreatePaint, so its text size stays DefaultFontSize; UpdateTextDrawing measures
        /// with it for that reason, while Paint's size changes.
        /// </summary>
        public Paint BackgroundSelectionPaint { get => _backgroundSelectionPaint ?? (_backgroundSelectionPaint = CreatePaint(Color.Black)); }

        #endregion

        public DrawingLayerText(RectF frame, Color color) : base(frame, color)
        {
            PostInitialize(color);
        }

        public DrawingLayerText(RectF frame, PointF startPoint, Color color) : base(frame, startPoint, color)
        {
            PostInitialize(color);
        }

        private void PostInitialize(Color color)
        {
            Color = color;
            // Set directly, so nothing is laid out or drawn until a point or text change calls
            // UpdateTextDrawing.
            Text = DateTime.Now.ToString("yyyy-MM-dd");
        }

        public string Text { get; private set; }

        public void UpdateText(string text)
        {
            Text = text;
            UpdateTextDrawing();
            // Each text change adds one history entry after the layout is refreshed.
            SaveToHistory();
        }

        public override Color Color
        {
            get => Paint.Color;
            set => UpdateColors(value);
        }

        public override bool IsSelected
        {
            get => base.IsSelected;
            set
            {
                base.IsSelected = value;
                UpdateColors(Color);
            }
        }

        private void UpdateColors(Color value)
        {
            Paint.Color = value;
            // Same color at alpha 128 of 255, about half opacity.
            BackgroundSelectionPaint.Color = Color.Argb(128, value.R, value.G, value.B);
        }

        protected override Paint CreatePaint(Color color)
        {
            Paint paint = new Paint();
            paint.SetStyle(Paint.Style.Fill);
            paint.TextSize = DefaultFontSize;

            paint.AntiAlias = true;
            paint.Color = color;

            return paint;
        }

        public override void OnDraw(Canvas canvas)
        {
            if (EndPoint == null || StartPoint == null || string.IsNullOrEmpty(Text))
            {
                return;
            }

            if (_area == null)
            {
                return;
            }

            canvas.Save();

            // Canvas.Rotate takes degrees, so π/2 rad becomes 90.
            float angle = 180 / (float)Math.PI * _textAngleRad;

            canvas.Rotate(angle, StartPoint.X, StartPoint.Y);
            canvas.DrawText(Text, StartPoint.X, StartPoint.Y, Paint);

            // Drawn in the rotated canvas so the box lines up with the text, and after it, so the
            // text is covered by the half-transparent color.
            if (IsSelected)
            {
                canvas.DrawRect(_area, BackgroundSelectionPaint);
            }

            canvas.Restore();

            // After Restore the handle circles of radius DrawingBuffer are drawn in unrotated
            // space.
            if (IsSelected)
            {
                canvas.DrawCircle(StartPoint.X, StartPoint.Y, DrawingBuffer, Paint);
                canvas.DrawCircle(EndPoint.X, EndPoint.Y, DrawingBuffer, Paint);
            }
        }

        public override void ChangeEndPoint(PointF endPoint)
        {
            // Unlike UpdateText, this adds no history entry.
            EndPoint = endPoint;
            UpdateTextDrawing();
        }

        public override void MoveDrawing(DrawingTouch type, PointF originalPoint, PointF newPoint)
        {
            var dx = newPoint.X - originalPoint.X;
            var dy = newPoint.Y - originalPoint.Y;

            // Start or End moves one point, changing the text's angle and size; Middle moves both
            // and keeps them. Example: a drag from (10,10) to (15,12) adds (5,2).
            switch (type)
            {
                case DrawingTouch.Start:
                    StartPoint = new PointF(StartPoint.X + dx, StartPoint.Y + dy);
                    break;
                case DrawingTouch.End:
                    EndPoint = new PointF(EndPoint.X + dx, EndPoint.Y + dy);
                    break;
                case DrawingTouch.Middle:
                    StartPoint = new PointF(StartPoint.X + dx, StartPoint.Y + dy);
                    EndPoint = new PointF(EndPoint.X + dx, EndPoint.Y + dy);
                    break;
            }

            UpdateTextDrawing();
        }

        public override void SaveToHistory()
        {
            TextHistoryEntry textEntry = new TextHistoryEntry()
            {
                StartPoint = StartPoint,
                EndPoint = EndPoint,
                Text = Text
            };

            HistoryArray.Add(textEntry);
        }

        public override bool UndoUntilHidden()
        {
            if (HistoryArray.Count > 1)
            {
                // The cast holds because SaveToHistory only adds TextHistoryEntry objects, and the
                // base SetFrame puts the same objects back.
                var entry = (TextHistoryEntry)HistoryArray[HistoryArray.Count - 2];
                StartPoint = entry.StartPoint;
                EndPoint = entry.EndPoint;
                Text = entry.Text;

                HistoryArray.RemoveAt(HistoryArray.Count - 1);
                UpdateTextDrawing();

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

            if (totalDistance - originalDistance <= DrawingBuffer || // Within the drawing buffer
                DistanceBetweenPoints(point, StartPoint) <= DrawingBuffer || // Within the start point
                DistanceBetweenPoints(point, EndPoint) <= DrawingBuffer) // Within the end point
            {
                var segmentDistance = System.Math.Min(DistanceBetweenPoints(point, StartPoint), DistanceBetweenPoints(point, EndPoint));

                // As in DrawingLayerLineBase, a touch within 2 × DrawingBuffer of the nearer end
                // is a handle; other touches go on to the text box test.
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
            }

            if (_area == null)
            {
                return DrawingTouch.No;
            }

            // Rotating the touch back around StartPoint puts it in _area's space. Example: at 90°,
            // StartPoint + (5, 50) maps to StartPoint + (50, -5), inside if the text is wider than
            // 50 and taller than 5.
            var rotatedTouch = RotatePoint(StartPoint.X, StartPoint.Y, -1 * _textAngleRad, point);

            if (_area.Contains(rotatedTouch.X, rotatedTouch.Y))
            {
                return DrawingTouch.Middle;
            }

            return DrawingTouch.No;
        }

        private PointF RotatePoint(float cx, float cy, float angle, PointF p)
        {
            return RotatePoint(cx, cy, angle, p.X, p.Y);
        }

        /// <summary>
        /// Standard 2D rotation of (pX, pY) by angle radians around (cx, cy).
        /// </summary>
        private PointF RotatePoint(float cx, float cy, float angle, float pX, float pY)
        {
            return new PointF((float)(Math.Cos(angle) * (pX - cx) - Math.Sin(angle) * (pY - cy) + cx),
                              (float)(Math.Sin(angle) * (pX - cx) + Math.Cos(angle) * (pY - cy) + cy));
        }

        public override void SetFrame(RectF value, bool allowDrawingUpscale)
        {
            // Calculate the current scaling
            RectF oldFrame = Frame;

            // The base scales the points; the layout is redone so size and box fit the new
            // distance.
            base.SetFrame(value, allowDrawingUpscale);

            if (oldFrame.IsEmpty)
            {
                return;
            }

            UpdateTextDrawing();
        }

        private void UpdateTextDrawing()
        {
            if (EndPoint == null || StartPoint == null || string.IsNullOrEmpty(Text))
            {
                return;
            }

            float fontSize = DefaultFontSize;

            var distance = DistanceBetweenPoints(StartPoint, EndPoint);

            // Calculate new font size
            var textBounds = new Rect();
            BackgroundSelectionPaint.GetTextBounds(Text, 0, Text.Length, textBounds);

            // Example: text 240 px wide at size 48 with points 120 apart gives a size of 24.
            fontSize *= distance / textBounds.Width();

            Paint.TextSize = fontSize;
            Paint.Color = Color;

            Paint.GetTextBounds(Text, 0, Text.Length, textBounds);

            _textAngleRad = (float)Math.Atan2(EndPoint.Y - StartPoint.Y, EndPoint.X - StartPoint.X);
            // Only the measured width and height are used: the box spans that width right of
            // StartPoint and that height above it, the baseline.
            _area = new RectF(StartPoint.X,
                              StartPoint.Y - textBounds.Height(),
                              StartPoint.X + textBounds.Width(),
                              StartPoint.Y);
        }
    }
}
