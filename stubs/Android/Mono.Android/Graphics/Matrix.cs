// Part of the Android host stand-in (Mono.Android): Android.Graphics.Matrix, written from the app's
// calls. The app only names the type (a using alias in 005's DrawingViewRenderer), so it has no
// members beyond the identity it starts as.
namespace Android.Graphics
{
    public class Matrix
    {
        public Matrix()
        {
        }
    }
}
