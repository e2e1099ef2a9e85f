/*
 * Builds, in code, the view for one document entry and finds the resources that style it. Each
 * entry is an absolute layout holding a horizontal icon-and-name row bound to the entry's data. A
 * transparent button is stretched over the row, so a tap anywhere on the entry opens the document.
 * Resources are looked up in the view first, then in the application.
 */
using MvvmCross;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.UI.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class AddressDetailsView : ContentView
    {
        private View CreateDocumentItem()
        {
            var iconLabel = new Label
            {
                HeightRequest = 24,
                WidthRequest = 24,
                TextColor = (Color)FindResource("ColorAccent"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)FindResource("fontAwesome5Regular")
            };
            // The icon glyph comes from the entry's Children value, passed through the
            // DocumentTypeToIcon converter and drawn in the icon font set above.
            iconLabel.SetBinding(Label.TextProperty,
                new Binding("Children", converter: (IValueConverter)FindResource("DocumentTypeToIcon")));

            var nameLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FindResource("ColorTextPrimaryLight")
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var contentStack = new StackLayout
            {
                Spacing = 8,
                Orientation = StackOrientation.Horizontal
            };
            AbsoluteLayout.SetLayoutFlags(contentStack, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(contentStack, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            contentStack.Children.Add(iconLabel);
            contentStack.Children.Add(nameLabel);

            var openButton = new Button
            {
                HeightRequest = 1,
                MinimumHeightRequest = 1
            };
            // The command is taken from mainContentView's binding context rather than the entry's
            // own context, while "." passes the bound entry itself as the parameter.
            openButton.SetBinding(Button.CommandProperty,
                new Binding("BindingContext.OpenDocumentCommand", source: mainContentView));
            openButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            AbsoluteLayout.SetLayoutFlags(openButton, AbsoluteLayoutFlags.SizeProportional);
            // Proportional bounds of 0,0,1,1 make the button fill the whole layout; because it is
            // added after the row, it sits on top and gets the taps.
            AbsoluteLayout.SetLayoutBounds(openButton, new Rectangle(0, 0, 1, 1));
            openButton.Effects.Add(new TransparentSelectableEffect
            {
                Color = (Color)FindResource("ColorEffectRipple")
            });

            var itemLayout = new AbsoluteLayout();
            itemLayout.Children.Add(contentStack);
            itemLayout.Children.Add(openButton);
            return itemLayout;
        }

        /// <summary>
        /// Returns null when neither dictionary has the key; callers cast the result directly, so
        /// every key they pass must exist.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
