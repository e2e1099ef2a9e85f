/*
 * Builds the row of action buttons for a document cell: a horizontal strip of three tappable
 * labels for delete, rename and download. CellItemActionsTemplate wraps LoadCellItemActions in a
 * DataTemplate, so each time the template creates content a fresh strip with its own gesture
 * recognizers is built. Each label's text is bound to an indexed Resources entry on the binding
 * context, and each tap goes to a handler on this view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Documents {
    public partial class AddressesDocumentsBrowserView
        : ContentView
        {
        /// <summary>
        /// The getter creates a new DataTemplate on every access rather than caching one.
        /// </summary>
        internal DataTemplate CellItemActionsTemplate => new DataTemplate(this.LoadCellItemActions);

        private View LoadCellItemActions() {
            // Zero spacing lets the coloured labels touch with no gap between them.
            StackLayout stackLayout = new StackLayout() { Spacing = 0, Orientation = StackOrientation.Horizontal, };
            // Each label is 80 units wide, so the strip is 240 wide. FillAndExpand with centred
            // text fills the cell's height. Colour components are RGBA in the 0 to 1 range, so (1,
            // 0, 0, 1) is opaque red.
            Label label1 = new Label {
                WidthRequest = 80,
                TextColor = (Color) FindStaticResource("ColorTextSecondary"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = new Color(
                    1,
                    0,
                    0,
                    1
                )
            };
            // The path indexes the binding context's Resources property by key, so the text
            // follows whatever resources that context supplies.
            label1.SetBinding(Label.TextProperty, "Resources[AddressesDocumentsPageButtonDelete]");
            TapGestureRecognizer deleteTap = new TapGestureRecognizer();
            deleteTap.Tapped += this.CellItemActionDelete_Tapped;
            label1.GestureRecognizers.Add(deleteTap);
            stackLayout.Children.Add(label1);
            // Built like the first label; only the background, resource key and tap handler
            // differ.
            Label label2 = new Label {
                WidthRequest = 80,
                TextColor = (Color) FindStaticResource("ColorTextSecondary"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = new Color(
                    0.9686274528503418,
                    0.5882353186607361,
                    0.27450981736183167,
                    1
                )
            };
            label2.SetBinding(Label.TextProperty, "Resources[AddressesDocumentsPageButtonRename]");
            TapGestureRecognizer renameTap = new TapGestureRecognizer();
            renameTap.Tapped += this.CellItemActionRename_Tapped;
            label2.GestureRecognizers.Add(renameTap);
            stackLayout.Children.Add(label2);
            Label label3 = new Label {
                WidthRequest = 80,
                TextColor = (Color) FindStaticResource("ColorTextSecondary"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = new Color(
                    0.4901960790157318,
                    0.48235294222831726,
                    0.5058823823928833,
                    1
                )
            };
            label3.SetBinding(Label.TextProperty, "Resources[AddressesDocumentsPageButtonDownload]");
            TapGestureRecognizer downloadTap = new TapGestureRecognizer();
            downloadTap.Tapped += this.CellItemActionDownload_Tapped;
            label3.GestureRecognizers.Add(downloadTap);
            stackLayout.Children.Add(label3);
            // The order of the Add calls sets the left-to-right order: delete, rename, download.
            return stackLayout;
        }
    }
}
