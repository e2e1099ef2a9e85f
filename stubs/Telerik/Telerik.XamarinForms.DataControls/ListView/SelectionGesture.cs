// Stand-in for Telerik UI for Xamarin: the gesture that selects a list view row, written from the app's
// calls (SelectionGesture.Tap).
namespace Telerik.XamarinForms.DataControls.ListView
{
    public enum SelectionGesture
    {
        Tap
    }
}
