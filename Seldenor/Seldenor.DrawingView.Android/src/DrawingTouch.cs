/*
 * Touch phases for drawing, with No as the enum's default zero value.
 */
namespace Seldenor.DrawingView.Android
{
    public enum DrawingTouch
    {
        No,
        Start,
        Middle,
        End
    }
}
