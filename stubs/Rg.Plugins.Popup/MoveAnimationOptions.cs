// Stand-in for Rg.Plugins.Popup: where a moving popup comes from or goes to, written from the app's calls
// (PositionIn="Bottom", PositionOut="Bottom").
namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Bottom
    }
}
