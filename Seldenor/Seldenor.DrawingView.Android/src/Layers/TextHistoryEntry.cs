/*
 * A history entry that additionally stores a text string, which may be null.
 */
namespace Seldenor.DrawingView.Android.Layers
{
    public class TextHistoryEntry : HistoryEntry
    {
        public string? Text { get; set; }
    }
}
