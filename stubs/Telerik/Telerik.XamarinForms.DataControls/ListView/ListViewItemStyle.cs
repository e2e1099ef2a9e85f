// Stand-in for Telerik UI for Xamarin: the style of list view rows, written from the app's calls
// (SelectedItemStyle = new ListViewItemStyle { BackgroundColor, TextCellTextColor, BorderColor,
// BorderLocation = Location.All, BorderWidth }).
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>Held by the list view for whoever draws its rows.</summary>
    public class ListViewItemStyle
    {
        public Color BackgroundColor { get; set; } = Color.Default;

        public Color TextCellTextColor { get; set; } = Color.Default;

        public Color BorderColor { get; set; } = Color.Default;

        public Location BorderLocation { get; set; }

        public double BorderWidth { get; set; }
    }
}
