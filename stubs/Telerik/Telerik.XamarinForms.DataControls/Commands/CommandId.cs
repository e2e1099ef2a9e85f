// Stand-in for Telerik UI for Xamarin: the ids of the list view's commands, written from the app's calls
// (CommandId.PullToRefreshRequested).
namespace Telerik.XamarinForms.DataControls.ListView.Commands
{
    public enum CommandId
    {
        PullToRefreshRequested
    }
}
