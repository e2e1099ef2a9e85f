/*
 * A saved start and end point pair for undo.
 */
using Android.Graphics;

namespace Seldenor.DrawingView.Android.Layers
{
    public class HistoryEntry
    {
        public PointF StartPoint { get; set; }
        public PointF EndPoint { get; set; }
    }
}
