// Stand-in for Telerik UI for Xamarin: the sides a row border is drawn on, written from the app's calls
// (Location.All).
namespace Telerik.XamarinForms.DataControls.ListView
{
    public enum Location
    {
        None,
        All
    }
}
