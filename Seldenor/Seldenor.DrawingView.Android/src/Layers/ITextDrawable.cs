/*
 * Contract for layers holding text, read through Text and replaced with UpdateText.
 */
namespace Seldenor.DrawingView.Android.Layers
{
    public interface ITextDrawable
    {
        string Text { get; }
    
        void UpdateText(string text);
    }
}
