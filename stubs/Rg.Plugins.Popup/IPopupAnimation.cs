// Stand-in for Rg.Plugins.Popup: the type of PopupPage.Animation, written from the app's calls (XAML
// sets a MoveAnimation).
namespace Rg.Plugins.Popup.Interfaces.Animations
{
    /// <summary>How a popup comes in and goes out; held as values, nothing is animated here.</summary>
    public interface IPopupAnimation
    {
    }
}
