// Stand-in for ContextMenu.Droid: ContextMenuViewRenderer.Preserve, written from the app's calls. The call
// only keeps the library's Android assembly in the linked app; there is nothing to do at run time.
namespace ContextMenu.Droid
{
    public class ContextMenuViewRenderer
    {
        public static void Preserve()
        {
        }
    }
}
