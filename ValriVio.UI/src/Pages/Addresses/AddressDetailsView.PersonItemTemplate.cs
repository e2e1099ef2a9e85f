/*
 * Builds the list-row template for a person: a round initials badge beside a two-line name and
 * address label, covered by a tap area spanning the whole row. Each row's views bind to that row's
 * item, except the tap command, which is read from mainContentView's BindingContext and receives
 * the row's item as its parameter. Colors and converters are looked up with FindResource every
 * time a row is built.
 */
using ValriVio.UI.Effects;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace ValriVio.UI.Pages.Addresses
{
    public partial class AddressDetailsView
    {
        /// <summary>
        /// The factory lambda runs once per realized row, so no views or bindings are shared
        /// between rows.
        /// </summary>
        private DataTemplate CreatePersonItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { ColumnSpacing = 8d };
                // The fixed 28-unit column matches the badge size, and the Auto column sizes to
                // the label text.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var initialsLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                initialsLabel.SetBinding(Label.TextProperty, "FirstLetter");
                // A resource under "ColorToForms" that is not an IValueConverter makes this cast
                // throw while the row is being built.
                initialsLabel.SetBinding(Label.TextColorProperty,
                    new Binding("InitialsColor", converter: (IValueConverter)FindResource("ColorToForms")));

                var initialsBorder = new RadBorder
                {
                    BorderColor = (Color)FindResource("ColorEffectBorder"),
                    BorderThickness = new Thickness(1d),
                    CornerRadius = new Thickness(28d),
                    Content = initialsLabel
                };
                initialsBorder.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("InitialsBackgroundColor", converter: (IValueConverter)FindResource("ColorToForms")));
                AbsoluteLayout.SetLayoutFlags(initialsBorder, AbsoluteLayoutFlags.PositionProportional);
                // With PositionProportional, x 0.5 centers the border horizontally, and y 0 keeps
                // it at the top; the width and height stay absolute at 28.
                AbsoluteLayout.SetLayoutBounds(initialsBorder, new Rectangle(0.5d, 0d, 28d, 28d));

                var initialsLayout = new AbsoluteLayout
                {
                    HeightRequest = 28d,
                    WidthRequest = 28d,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0d)
                };
                Grid.SetColumn(initialsLayout, 0);
                initialsLayout.Children.Add(initialsBorder);
                grid.Children.Add(initialsLayout);

                // A missing key throws from FindResource, which falls back to the application
                // resources indexer.
                var nameSpan = new Span { TextColor = (Color)FindResource("ColorAccent") };
                nameSpan.SetBinding(Span.TextProperty, "Name");
                var addressSpan = new Span();
                addressSpan.SetBinding(Span.TextProperty, "Address");

                var formattedText = new FormattedString();
                formattedText.Spans.Add(nameSpan);
                // The newline span puts the address on a second line under the name.
                formattedText.Spans.Add(new Span { Text = "\n" });
                formattedText.Spans.Add(addressSpan);

                var detailsLabel = new Label
                {
                    TextColor = (Color)FindResource("ColorTextPrimary"),
                    FormattedText = formattedText
                };
                Grid.SetColumn(detailsLabel, 1);
                grid.Children.Add(detailsLabel);

                var tapArea = new BoxView();
                Grid.SetColumn(tapArea, 0);
                // Added after the badge and label, this view sits above both columns, so a tap
                // anywhere on the row reaches it.
                Grid.SetColumnSpan(tapArea, 2);

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.OpenPersonCommand", source: mainContentView));
                // The "." path passes the row's item itself to the command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tapArea.GestureRecognizers.Add(tapGesture);

                tapArea.Effects.Add(new TransparentSelectableEffect
                {
                    IsBorderless = false,
                    Color = (Color)FindResource("ColorEffectRipple")
                });
                grid.Children.Add(tapArea);

                return grid;
            });
        }
    }
}
