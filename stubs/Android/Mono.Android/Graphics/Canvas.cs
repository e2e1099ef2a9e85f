// Part of the Android host stand-in (Mono.Android): Android.Graphics.Canvas, drawing into a Bitmap
// through a SkiaSharp SKCanvas, written from the app's calls.
using System;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Draws into the pixels of a mutable Bitmap. A Canvas made without a bitmap draws nothing.
    /// </summary>
    public class Canvas
    {
        /// <summary>
        /// Largest bitmap side a software canvas can draw.
        /// </summary>
        private const int MaximumBitmapSize = 32766;

        private readonly SKCanvas _canvas;
        private readonly Bitmap _bitmap;

        public Canvas()
        {
            _canvas = new SKNoDrawCanvas(0, 0);
        }

        public Canvas(Bitmap bitmap)
        {
            if (!bitmap.IsMutable)
            {
                throw new InvalidOperationException("Immutable bitmap passed to Canvas constructor");
            }

            _bitmap = bitmap;
            _canvas = new SKCanvas(bitmap.Native);
        }

        public int MaximumBitmapWidth => MaximumBitmapSize;

        public int MaximumBitmapHeight => MaximumBitmapSize;

        /// <summary>
        /// Saves the current rotation, translation and scale; returns the depth before the save.
        /// </summary>
        public int Save() => _canvas.Save();

        public void Restore() => _canvas.Restore();

        /// <summary>
        /// Rotates what is drawn next by degrees (clockwise) around (px, py).
        /// </summary>
        public void Rotate(float degrees, float px, float py) => _canvas.RotateDegrees(degrees, px, py);

        public void Scale(float sx, float sy) => _canvas.Scale(sx, sy);

        public void DrawRect(Rect rect, Paint paint) => _canvas.DrawRect(rect.ToSKRect(), paint.Native);

        public void DrawRect(RectF rect, Paint paint) => _canvas.DrawRect(rect.ToSKRect(), paint.Native);

        public void DrawCircle(float cx, float cy, float radius, Paint paint) => _canvas.DrawCircle(cx, cy, radius, paint.Native);

        public void DrawPath(Path path, Paint paint) => _canvas.DrawPath(path.Native, paint.Native);

        /// <summary>
        /// Draws the text with its baseline at y; x is its left, centre or right according to the
        /// paint's TextAlign.
        /// </summary>
        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (var font = paint.CreateFont())
            {
                _canvas.DrawText(text, x, y, paint.SkTextAlign, font, paint.Native);
            }
        }
    }
}
