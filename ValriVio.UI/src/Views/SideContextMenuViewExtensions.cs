/*
 * Reads the non-public CurrentState property declared on BaseContextMenuView through reflection
 * and casts its value to ScrollState for a SideContextMenuView.
 */
using System.Reflection;
using ContextMenu;
using ContextMenu.Views;
using MvvmCross;

namespace ValriVio.UI.Views
{
    [Preserve(AllMembers = true)]
    public static class SideContextMenuViewExtensions
    {
        public static ScrollState GetCurrentState(this SideContextMenuView self)
        {
            var prop = typeof(BaseContextMenuView).GetProperty("CurrentState",
                BindingFlags.NonPublic | BindingFlags.Instance);
            return (ScrollState) prop.GetValue(self);
        }
    }
}
