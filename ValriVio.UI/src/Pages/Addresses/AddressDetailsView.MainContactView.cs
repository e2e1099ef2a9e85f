/*
 * Builds, in code, a tappable row that shows a contact's initials badge beside its name and
 * address, all bound to properties of the row's inherited binding context. Colors and the
 * converter come through a resource lookup that prefers this view's own dictionary. A transparent
 * overlay covering the row sends taps to the open-contact command on mainContentView's binding
 * context, passing the row's item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross;
using MvvmCross.Forms.Views;
using Telerik.XamarinForms.Primitives;
using ValriVio.UI.Effects;

namespace ValriVio.UI.Pages.Addresses
{
    public partial class AddressDetailsView : ContentView
    {
        private object GetResource(string key)
        {
            // The local dictionary is checked first, so a key defined on this view overrides the
            // application-wide entry of the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private View CreateMainContactView()
        {
            var grid = new Grid { ColumnSpacing = 8 };
            // The fixed 28-unit column matches the badge size, and the Auto column sizes to the
            // name and address text.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var initialsLayout = new AbsoluteLayout
            {
                HeightRequest = 28,
                WidthRequest = 28,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(initialsLayout, 0);

            var initialsBorder = new RadBorder
            {
                BorderColor = (Color)GetResource("ColorEffectBorder"),
                BorderThickness = new Thickness(1),
                CornerRadius = new Thickness(28)
            };
            AbsoluteLayout.SetLayoutFlags(initialsBorder, AbsoluteLayoutFlags.PositionProportional);
            // Proportional position with x 0.5 centers the badge horizontally and y 0 pins it to
            // the top, while width and height stay absolute at 28.
            AbsoluteLayout.SetLayoutBounds(initialsBorder, new Rectangle(0.5, 0, 28, 28));
            initialsBorder.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("InitialsBackgroundColor", converter: (IValueConverter)GetResource("ColorToForms")));

            var initialsLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            initialsLabel.SetBinding(Label.TextProperty, "FirstLetter");
            initialsLabel.SetBinding(Label.TextColorProperty,
                new Binding("InitialsColor", converter: (IValueConverter)GetResource("ColorToForms")));

            initialsBorder.Content = initialsLabel;
            initialsLayout.Children.Add(initialsBorder);
            grid.Children.Add(initialsLayout);

            var nameSpan = new Span { TextColor = (Color)GetResource("ColorAccent") };
            nameSpan.SetBinding(Span.TextProperty, "Name");

            var addressSpan = new Span();
            addressSpan.SetBinding(Span.TextProperty, "Address");

            var formattedText = new FormattedString();
            formattedText.Spans.Add(nameSpan);
            // The newline span splits one label into two lines, with the accent-colored name above
            // the address.
            formattedText.Spans.Add(new Span { Text = "\n" });
            formattedText.Spans.Add(addressSpan);

            var detailsLabel = new Label
            {
                TextColor = (Color)GetResource("ColorTextPrimary"),
                FormattedText = formattedText
            };
            Grid.SetColumn(detailsLabel, 1);
            grid.Children.Add(detailsLabel);

            // Added last and spanning both columns, this box lies over the badge and label, so a
            // tap anywhere on the row reaches it.
            var tapArea = new BoxView();
            Grid.SetColumn(tapArea, 0);
            Grid.SetColumnSpan(tapArea, 2);

            var tapGesture = new TapGestureRecognizer();
            // The command is read from mainContentView's binding context because the row's own
            // context is the contact item, which is passed as the parameter through the "." path.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.OpenMainContactCommand", source: mainContentView));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            tapArea.GestureRecognizers.Add(tapGesture);

            tapArea.Effects.Add(new TransparentSelectableEffect
            {
                IsBorderless = false,
                Color = (Color)GetResource("ColorEffectRipple")
            });
            grid.Children.Add(tapArea);

            return grid;
        }
    }
}
