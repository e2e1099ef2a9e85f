/*
 * Builds the row template for the document browser's small directory view. Each row is a
 * fixed-height grid with a 48-unit icon column, overlaid by an image that starts hidden, and a
 * name label above a changed-on label. Template resources are resolved through LookupResource. Row
 * width follows containerView's Width. Taps go to CellItemView_Tapped, and successful image loads
 * go to Handle_DocumentImageLoadedSuccessfully.
 */
using FFImageLoading.Forms;

using MvvmCross.Forms.Views;

using ValriVio.Core.ViewModels.Addresses.Documents;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
using Xamarin.Forms.Xaml.Diagnostics;

namespace ValriVio.UI.Pages.Addresses.Documents
{
	public partial class AddressesDocumentsBrowserView : ContentView
    {
        /// <summary>
        /// Returns the entry from this view's own Resources when it has one, otherwise from the
        /// application-wide dictionary, so a local entry overrides a global one with the same key.
        /// </summary>
        private object LookupResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }

        /// <summary>
        /// The factory runs once per displayed item, so every row gets fresh views and its own name
        /// scope; registering the same names in a shared scope would collide.
        /// </summary>
        private DataTemplate CreateSmallDirectoryItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemLayout = new AbsoluteLayout();
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(itemLayout, nameScope);

                // Both the outer layout and the grid get their width from containerView's Width
                // through DocumentCellFitWidthConverter, so rows resize when the container does.
                itemLayout.SetBinding(VisualElement.WidthRequestProperty,
                    new Binding("Width", converter: (IValueConverter)LookupResource("DocumentCellFitWidthConverter"), source: containerView));

                var grid = new Grid
                {
                    RowSpacing = 0,
                    Padding = new Thickness(0, 8),
                    HeightRequest = 49
                };
                grid.SetBinding(VisualElement.WidthRequestProperty,
                    new Binding("Width", converter: (IValueConverter)LookupResource("DocumentCellFitWidthConverter"), source: containerView));
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The two outer star rows share the spare height equally, which centres the two
                // auto-sized label rows vertically inside the 49-unit grid and its 8-unit top and
                // bottom padding.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // The recognizer is attached to the grid, so the handler receives the grid as
                // sender and can read the item from its BindingContext.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += CellItemView_Tapped;
                grid.GestureRecognizers.Add(tapGesture);

                var labelIcon = new Label
                {
                    StyleId = "labelIcon",
                    HeightRequest = 48,
                    WidthRequest = 48,
                    TextColor = (Color)LookupResource("ColorAccent"),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 40,
                    FontFamily = (string)LookupResource("fontAwesome5Regular")
                };
                Grid.SetColumn(labelIcon, 0);
                Grid.SetRow(labelIcon, 0);
                // Spanning all four rows centres the icon over the whole cell, and the image below
                // takes the same cell so it overlays the icon.
                Grid.SetRowSpan(labelIcon, 4);
                // The glyph text comes from the item's FileExtension through the
                // FileExtensionToIcon converter.
                labelIcon.SetBinding(Label.TextProperty,
                    new Binding("FileExtension", converter: (IValueConverter)LookupResource("FileExtensionToIcon")));
                nameScope.RegisterName("labelIcon", labelIcon);
                grid.Children.Add(labelIcon);

                // Starts hidden and is decoded at its 48x48 view size instead of full resolution.
                var cachedImage = new CachedImage
                {
                    StyleId = "cachedImage",
                    HeightRequest = 48,
                    WidthRequest = 48,
                    DownsampleToViewSize = true,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    IsVisible = false
                };
                Grid.SetColumn(cachedImage, 0);
                Grid.SetRow(cachedImage, 0);
                Grid.SetRowSpan(cachedImage, 4);
                cachedImage.SetBinding(CachedImage.SourceProperty, "ImagePath");
                cachedImage.Success += Handle_DocumentImageLoadedSuccessfully;
                nameScope.RegisterName("cachedImage", cachedImage);
                grid.Children.Add(cachedImage);

                // Middle truncation keeps both the start and the end of a long name, such as its
                // extension, visible.
                var labelName = new Label
                {
                    StyleId = "labelName",
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = (Color)LookupResource("ColorTextPrimary"),
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                };
                Grid.SetColumn(labelName, 1);
                Grid.SetRow(labelName, 1);
                labelName.SetBinding(Label.TextProperty, "Name");
                nameScope.RegisterName("labelName", labelName);
                grid.Children.Add(labelName);

                var labelChangedOn = new Label
                {
                    StyleId = "labelChangedOn",
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = (Color)LookupResource("ColorTextPrimary"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                Grid.SetColumn(labelChangedOn, 1);
                Grid.SetRow(labelChangedOn, 2);

                var changedOnCaption = new Span();
                // The indexer path reads the AddressesDocumentsPageLabelChangedOn entry from the
                // bound item's Resources property, not from the view's resource dictionaries.
                changedOnCaption.SetBinding(Span.TextProperty, "Resources[AddressesDocumentsPageLabelChangedOn]");
                var separator = new Span { Text = ": " };
                var changedOnDate = new Span();
                // Formats ChangedDate as a two-digit day, an abbreviated month name and a
                // four-digit year, with the month text following the current culture.
                changedOnDate.SetBinding(Span.TextProperty, new Binding("ChangedDate", stringFormat: "{0:dd MMM yyyy}"));

                var formattedText = new FormattedString();
                formattedText.Spans.Add(changedOnCaption);
                formattedText.Spans.Add(separator);
                formattedText.Spans.Add(changedOnDate);
                labelChangedOn.FormattedText = formattedText;
                nameScope.RegisterName("labelChangedOn", labelChangedOn);
                grid.Children.Add(labelChangedOn);

                itemLayout.Children.Add(grid);
                return itemLayout;
            });
        }
    }
}
