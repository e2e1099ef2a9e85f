// Part of the Android host stand-in (Mono.Android): Android.Graphics.Path, backed by a SkiaSharp
// SKPathBuilder, written from the app's calls.
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// A mutable outline of contours. Drawing takes a snapshot of its current state.
    /// </summary>
    public class Path
    {
        public enum FillType
        {
            Winding,
            EvenOdd,
            InverseWinding,
            InverseEvenOdd
        }

        public enum Direction
        {
            Cw,
            Ccw
        }

        private SKPathBuilder _builder;
        private SKPath _snapshot;

        public Path()
        {
            _builder = new SKPathBuilder();
        }

        /// <summary>
        /// A copy of the other path; the two change independently afterwards.
        /// </summary>
        public Path(Path src)
        {
            _builder = new SKPathBuilder(src.Native);
        }

        /// <summary>
        /// The path as it is now, for drawing and for adding to other paths.
        /// </summary>
        internal SKPath Native => _snapshot ?? (_snapshot = _builder.Snapshot());

        public void MoveTo(float x, float y)
        {
            _builder.MoveTo(x, y);
            _snapshot = null;
        }

        public void LineTo(float x, float y)
        {
            _builder.LineTo(x, y);
            _snapshot = null;
        }

        public void Close()
        {
            _builder.Close();
            _snapshot = null;
        }

        public void AddCircle(float x, float y, float radius, Direction dir)
        {
            _builder.AddCircle(x, y, radius, dir == Direction.Ccw ? SKPathDirection.CounterClockwise : SKPathDirection.Clockwise);
            _snapshot = null;
        }

        /// <summary>
        /// Appends the other path's contours as new contours.
        /// </summary>
        public void AddPath(Path src)
        {
            _builder.AddPath(src.Native, SKPathAddMode.Append);
            _snapshot = null;
        }

        public void SetFillType(FillType ft)
        {
            switch (ft)
            {
                case FillType.EvenOdd:
                    _builder.FillType = SKPathFillType.EvenOdd;
                    break;
                case FillType.InverseWinding:
                    _builder.FillType = SKPathFillType.InverseWinding;
                    break;
                case FillType.InverseEvenOdd:
                    _builder.FillType = SKPathFillType.InverseEvenOdd;
                    break;
                default:
                    _builder.FillType = SKPathFillType.Winding;
                    break;
            }

            _snapshot = null;
        }

        /// <summary>
        /// Moves every point of the path by (dx, dy).
        /// </summary>
        public void Offset(float dx, float dy)
        {
            var moved = new SKPath(Native);
            moved.Offset(dx, dy);
            _builder = new SKPathBuilder(moved);
            _snapshot = moved;
        }
    }
}
