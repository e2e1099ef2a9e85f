// Stand-in for the Xamarin.Forms ContextMenu library: whether a row's menu is shown, written from the
// app's calls (ScrollState.Closed and ScrollState.Open, read from the non-public CurrentState).
namespace ContextMenu
{
    public enum ScrollState
    {
        Closed,
        Open
    }
}
