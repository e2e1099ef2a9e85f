// Stand-in for the Xamarin.Forms ContextMenu library: the row whose menu is swiped in from the side,
// written from the app's calls (ForceOpen(bool) and ForceClose(bool); the app's
// ExtendedSideContextMenuView derives from it).
namespace ContextMenu.Views
{
    /// <summary>A row whose menu opens beside it; ForceOpen is also what a swipe does.</summary>
    public class SideContextMenuView : BaseContextMenuView
    {
        /// <summary>Shows the menu. Nothing is animated here.</summary>
        public void ForceOpen(bool animated = true)
        {
            CurrentState = ScrollState.Open;
        }

        /// <summary>Hides the menu. Nothing is animated here.</summary>
        public void ForceClose(bool animated = true)
        {
            CurrentState = ScrollState.Closed;
        }
    }
}
