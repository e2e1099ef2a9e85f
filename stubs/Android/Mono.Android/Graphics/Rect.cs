// Part of the Android host stand-in (Mono.Android): Android.Graphics.Rect and RectF, written from the
// app's calls.
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Integer rectangle; Right and Bottom are exclusive, as on Android.
    /// </summary>
    public class Rect
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public bool IsEmpty => Left >= Right || Top >= Bottom;

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        internal SKRect ToSKRect() => new SKRect(Left, Top, Right, Bottom);

        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }

    /// <summary>
    /// Float rectangle.
    /// </summary>
    public class RectF
    {
        public RectF()
        {
        }

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public bool IsEmpty => Left >= Right || Top >= Bottom;

        public float Width() => Right - Left;

        public float Height() => Bottom - Top;

        /// <summary>
        /// Left and top edges are inside, right and bottom edges outside; an empty rectangle contains
        /// nothing.
        /// </summary>
        public bool Contains(float x, float y)
        {
            return Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
        }

        internal SKRect ToSKRect() => new SKRect(Left, Top, Right, Bottom);

        public override string ToString() => $"RectF({Left}, {Top}, {Right}, {Bottom})";
    }
}
