/*
 * Builds, in code, the visual tree for one document row in the addresses documents browser. The
 * tree has an outer layout, a swipe context menu view and a content grid. The grid holds a
 * file-type glyph or thumbnail, an offline marker, the name and changed date, and an action-menu
 * button. Widths follow containerView through a converter. Resources are resolved up the element's
 * parent chain, then in the application dictionary. Named parts go into a per-row name scope.
 */
using System;
using ContextMenu;
using FFImageLoading.Forms;
using MvvmCross.Forms.Views;
using ValriVio.UI.Effects;
using ValriVio.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Documents
{
    public partial class AddressesDocumentsBrowserView : ContentView
	{
        /// <summary>
        /// Each call creates a fresh tree with its own NameScope. This lets every row register the
        /// same names without clashing. The object returned is the outer AbsoluteLayout.
        /// </summary>
        private object LoadDocumentCellTemplate()
        {
            var layout = new AbsoluteLayout();
            var nameScope = new NameScope();
            NameScope.SetNameScope(layout, nameScope);
            // The outer layout and the inner grid both track containerView's converted width, so a
            // row resizes with the container rather than with its content.
            layout.SetBinding(VisualElement.WidthRequestProperty, CreateContainerWidthBinding());

            var cell = new ExtendedSideContextMenuView();
            // Bounds (0,0,1,1) with all-proportional flags make the context menu view fill the
            // whole outer layout.
            AbsoluteLayout.SetLayoutBounds(cell, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(cell, AbsoluteLayoutFlags.All);
            cell.ContextTemplate = (DataTemplate)FindStaticResource("TemplateSwipeMenu");

            // The fixed height of 49 minus the vertical padding of 8+8 leaves 33 units for the
            // rows.
            var grid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(0, 8),
                HeightRequest = 49
            };
            grid.SetBinding(VisualElement.WidthRequestProperty, CreateContainerWidthBinding());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
            // The two star rows around the auto rows split the spare height equally, which centers
            // the name and date lines vertically in the middle column.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var cellTap = new TapGestureRecognizer();
            cellTap.Tapped += CellItemView_Tapped;
            grid.GestureRecognizers.Add(cellTap);

            // The glyph, thumbnail and offline overlay all sit in column 0 across all four rows,
            // so they share one 48x48 slot.
            var labelIcon = new Label
            {
                HeightRequest = 48,
                WidthRequest = 48,
                TextColor = (Color)FindStaticResource("ColorAccent"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 40,
                FontFamily = (string)FindStaticResource("fontAwesome5Regular")
            };
            RegisterTemplateName(nameScope, "labelIcon", labelIcon);
            Grid.SetColumn(labelIcon, 0);
            Grid.SetRow(labelIcon, 0);
            Grid.SetRowSpan(labelIcon, 4);
            // The Not converter makes this glyph visible exactly when the thumbnail is not, so
            // only one of the two shows at a time.
            labelIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsImageLoaded", converter: (IValueConverter)FindStaticResource("Not")));
            labelIcon.SetBinding(Label.TextProperty, new Binding("FileExtension", converter: (IValueConverter)FindStaticResource("FileExtensionToIcon")));
            grid.Children.Add(labelIcon);

            var cachedImage = new CachedImage
            {
                HeightRequest = 48,
                WidthRequest = 48,
                DownsampleToViewSize = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };
            RegisterTemplateName(nameScope, "cachedImage", cachedImage);
            Grid.SetColumn(cachedImage, 0);
            Grid.SetRow(cachedImage, 0);
            Grid.SetRowSpan(cachedImage, 4);
            cachedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsImageLoaded"));
            cachedImage.SetBinding(CachedImage.SourceProperty, new Binding("ImagePath"));
            // The success command of the image is bound to the row's ImageLoadedCommand. That is
            // the hook for the item to react once the image has loaded.
            cachedImage.SetBinding(CachedImage.SuccessCommandProperty, new Binding("ImageLoadedCommand"));
            grid.Children.Add(cachedImage);

            // The overlay stays unnamed and is stacked over the thumbnail; it exists only to
            // position the offline marker.
            var offlineLayout = new AbsoluteLayout
            {
                HeightRequest = 48,
                WidthRequest = 48
            };
            Grid.SetColumn(offlineLayout, 0);
            Grid.SetRow(offlineLayout, 0);
            Grid.SetRowSpan(offlineLayout, 4);

            var offlineIcon = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End,
                Text = "\uF0C2",
                FontSize = 16,
                FontFamily = (string)FindStaticResource("fontAwesome5"),
                TextColor = new Color(1, 0, 0)
            };
            AbsoluteLayout.SetLayoutFlags(offlineIcon, AbsoluteLayoutFlags.PositionProportional);
            // With position-proportional flags, (1,1) puts the auto-sized marker flush against the
            // bottom-right corner of the 48x48 overlay. The marker shows only while
            // IsModifiedOffline is true.
            AbsoluteLayout.SetLayoutBounds(offlineIcon, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            offlineIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsModifiedOffline"));
            offlineLayout.Children.Add(offlineIcon);
            grid.Children.Add(offlineLayout);

            var labelName = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = (Color)FindStaticResource("ColorTextPrimary"),
                LineBreakMode = LineBreakMode.MiddleTruncation,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            RegisterTemplateName(nameScope, "labelName", labelName);
            Grid.SetColumn(labelName, 1);
            Grid.SetRow(labelName, 1);
            labelName.SetBinding(Label.TextProperty, new Binding("Name"));
            grid.Children.Add(labelName);

            var labelChangedOn = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = (Color)FindStaticResource("ColorTextPrimary"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            RegisterTemplateName(nameScope, "labelChangedOn", labelChangedOn);
            Grid.SetColumn(labelChangedOn, 1);
            Grid.SetRow(labelChangedOn, 2);

            var changedOnText = new FormattedString();
            var captionSpan = new Span();
            // The caption comes from an indexer binding on the item's Resources. The result is the
            // caption, a literal ": ", and then the date.
            captionSpan.SetBinding(Span.TextProperty, new Binding("Resources[AddressesDocumentsPageLabelChangedOn]"));
            changedOnText.Spans.Add(captionSpan);
            changedOnText.Spans.Add(new Span { Text = ": " });
            var dateSpan = new Span();
            // The format gives a two-digit day, an abbreviated month name and a four-digit year,
            // all under the current culture.
            dateSpan.SetBinding(Span.TextProperty, new Binding("ChangedDate", stringFormat: "{0:dd MMM yyyy}"));
            changedOnText.Spans.Add(dateSpan);
            labelChangedOn.FormattedText = changedOnText;
            grid.Children.Add(labelChangedOn);

            var actionMenuLabel = new Label
            {
                HeightRequest = 32,
                WidthRequest = 32,
                TextColor = (Color)FindStaticResource("ColorTextPrimaryLight"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontFamily = (string)FindStaticResource("fontAwesome5"),
                Text = "\uF142"
            };
            Grid.SetColumn(actionMenuLabel, 2);
            Grid.SetRow(actionMenuLabel, 0);
            Grid.SetRowSpan(actionMenuLabel, 4);

            // This recognizer is separate from the grid-wide tap, so taps on the button reach
            // CellItemActionMenu_Tapped.
            var actionMenuTap = new TapGestureRecognizer();
            actionMenuTap.Tapped += CellItemActionMenu_Tapped;
            actionMenuLabel.GestureRecognizers.Add(actionMenuTap);

            var rippleEffect = new TransparentSelectableEffect
            {
                IsBorderless = true,
                Color = (Color)FindStaticResource("ColorEffectRipple")
            };
            actionMenuLabel.Effects.Add(rippleEffect);
            grid.Children.Add(actionMenuLabel);

            // The grid becomes the visible content of the context menu view; the swipe menu comes
            // from ContextTemplate.
            cell.SetValue(BaseContextMenuView.ViewProperty, grid);
            layout.Children.Add(cell);

            return layout;
        }

        /// <summary>
        /// Returns a new Binding on each call, so the layout and the grid each receive their own
        /// instance bound to containerView.Width.
        /// </summary>
        private Binding CreateContainerWidthBinding()
        {
            return new Binding("Width",
                converter: (IValueConverter)FindStaticResource("DocumentCellFitWidthConverter"),
                source: containerView);
        }

        /// <summary>
        /// Resolves a key the way a dynamic lookup would, starting at this view and walking the
        /// parents. Results depend on where the view sits in the tree when the template is built. A
        /// view not yet attached sees only its own and the application resources. Callers cast the
        /// result directly, so a missing or wrongly typed resource fails at the cast.
        /// </summary>
        private object FindStaticResource(string key)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                // Elements that are not VisualElement, or that have no resource dictionary, are
                // skipped, and the walk goes on to their parent.
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                    return value;
            }

            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each name can be registered only once within a scope. A StyleId that is already set is
        /// kept; otherwise the registered name is copied into it.
        /// </summary>
        private static void RegisterTemplateName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null)
                element.StyleId = name;
        }
    }
}
