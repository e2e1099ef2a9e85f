/*
 * A SideContextMenuView subtype with no added members, marked with Preserve so the linker keeps
 * it.
 */
using ContextMenu.Views;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ExtendedSideContextMenuView : SideContextMenuView
    {
        public ExtendedSideContextMenuView()
        {
        }
    }
}
