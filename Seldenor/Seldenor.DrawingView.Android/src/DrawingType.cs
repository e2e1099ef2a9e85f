/*
 * Chooses the layer DrawingLayerFactory.Create builds; any other value makes it throw.
 */
namespace Seldenor.DrawingView.Android
{
    public enum DrawingType
    {
        Arrow,
        Line,
        RulerArrow,
        RulerLine,
        Graffiti,
        Text
    }
}
