// Part of the Android host stand-in (Mono.Android): Android.Graphics.Point and PointF, written from
// the app's calls.
namespace Android.Graphics
{
    /// <summary>
    /// Integer point; filled in by calls such as Display.GetRealSize.
    /// </summary>
    public class Point
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public override string ToString() => $"Point({X}, {Y})";
    }

    /// <summary>
    /// Float point; a mutable object, as on Android.
    /// </summary>
    public class PointF
    {
        public PointF()
        {
        }

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public override string ToString() => $"PointF({X}, {Y})";
    }
}
