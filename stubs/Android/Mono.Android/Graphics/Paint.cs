// Part of the Android host stand-in (Mono.Android): Android.Graphics.Paint and PaintFlags, backed by
// a SkiaSharp SKPaint and SKFont, written from the app's calls.
using System;
using SkiaSharp;

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    /// <summary>
    /// How shapes and text are drawn. Android's defaults: opaque black, fill, hairline stroke, no
    /// anti-aliasing unless asked, 12px text aligned left, the default typeface.
    /// </summary>
    public class Paint
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        public enum Align
        {
            Left,
            Center,
            Right
        }

        private Color _color = Color.Black;
        private Typeface _typeface;
        private PathEffect _pathEffect;

        public Paint()
        {
            Native = new SKPaint { Color = SKColors.Black, Style = SKPaintStyle.Fill, StrokeWidth = 0, IsAntialias = false };
        }

        public Paint(PaintFlags flags) : this()
        {
            AntiAlias = (flags & PaintFlags.AntiAlias) != 0;
        }

        /// <summary>
        /// A copy of every setting of the other paint; later changes to either do not affect the other.
        /// </summary>
        public Paint(Paint paint)
        {
            Native = paint.Native.Clone();
            _color = paint._color;
            _typeface = paint._typeface;
            _pathEffect = paint._pathEffect;
            TextSize = paint.TextSize;
            TextAlign = paint.TextAlign;
        }

        internal SKPaint Native { get; }

        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                Native.Color = new SKColor(unchecked((uint)value.ToArgb()));
            }
        }

        public bool AntiAlias
        {
            get => Native.IsAntialias;
            set => Native.IsAntialias = value;
        }

        public float StrokeWidth
        {
            get => Native.StrokeWidth;
            set => Native.StrokeWidth = value;
        }

        public float TextSize { get; set; } = 12f;

        public Align TextAlign { get; set; } = Align.Left;

        public void SetStyle(Style style)
        {
            switch (style)
            {
                case Style.Stroke:
                    Native.Style = SKPaintStyle.Stroke;
                    break;
                case Style.FillAndStroke:
                    Native.Style = SKPaintStyle.StrokeAndFill;
                    break;
                default:
                    Native.Style = SKPaintStyle.Fill;
                    break;
            }
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            _typeface = typeface;
            return typeface;
        }

        /// <summary>
        /// Null removes the effect.
        /// </summary>
        public PathEffect SetPathEffect(PathEffect effect)
        {
            _pathEffect = effect;
            Native.PathEffect = effect?.Native;
            return effect;
        }

        /// <summary>
        /// Advance width of the text at the current size and typeface.
        /// </summary>
        public float MeasureText(string text)
        {
            using (var font = CreateFont())
            {
                return font.MeasureText(text ?? string.Empty);
            }
        }

        /// <summary>
        /// Distance above the baseline, negative.
        /// </summary>
        public float Ascent()
        {
            using (var font = CreateFont())
            {
                return font.Metrics.Ascent;
            }
        }

        /// <summary>
        /// Distance below the baseline, positive.
        /// </summary>
        public float Descent()
        {
            using (var font = CreateFont())
            {
                return font.Metrics.Descent;
            }
        }

        /// <summary>
        /// The smallest integer rectangle around the ink of text[start..end), relative to the start of
        /// the baseline at (0,0); empty text gives an empty rectangle.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            if (text == null || bounds == null)
            {
                throw new ArgumentNullException(text == null ? nameof(text) : nameof(bounds));
            }

            if (start < 0 || end > text.Length || start > end)
            {
                throw new ArgumentOutOfRangeException(nameof(start));
            }

            if (start == end)
            {
                bounds.Set(0, 0, 0, 0);
                return;
            }

            using (var font = CreateFont())
            {
                font.MeasureText(text.Substring(start, end - start), out var ink);
                bounds.Set((int)Math.Floor(ink.Left), (int)Math.Floor(ink.Top), (int)Math.Ceiling(ink.Right), (int)Math.Ceiling(ink.Bottom));
            }
        }

        internal SKFont CreateFont()
        {
            var typeface = _typeface?.Native ?? Typeface.Default.Native;
            return new SKFont(typeface, TextSize)
            {
                Edging = AntiAlias ? SKFontEdging.Antialias : SKFontEdging.Alias
            };
        }

        internal SKTextAlign SkTextAlign
        {
            get
            {
                switch (TextAlign)
                {
                    case Align.Center:
                        return SKTextAlign.Center;
                    case Align.Right:
                        return SKTextAlign.Right;
                    default:
                        return SKTextAlign.Left;
                }
            }
        }
    }
}
