// Stand-in for Telerik UI for Xamarin: the style of the list view's group headers, written from the
// app's calls (GroupHeaderStyle = new ListViewGroupStyle { BackgroundColor = ... }).
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>Held by the list view for whoever draws its group headers.</summary>
    public class ListViewGroupStyle
    {
        public Color BackgroundColor { get; set; } = Color.Default;
    }
}
