// Stand-in for Telerik UI for Xamarin: the cell an item template of the list view returns, written from
// the app's calls (new ListViewTemplateCell { View = grid }).
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>A list view row whose content is View; its binding context is the row's item.</summary>
    public class ListViewTemplateCell : ViewCell
    {
    }
}
