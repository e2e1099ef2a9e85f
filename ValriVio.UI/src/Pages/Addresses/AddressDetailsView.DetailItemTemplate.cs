/*
 * Builds the row template for address detail items. Each row is a horizontal stack: a fixed-width,
 * tail-truncated title label beside a tappable value label bound to the item's Value,
 * ActionCommand and IsActionable. Colors and sizes come from FindResource, which checks the view's
 * own resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross;
using ValriVio.Core.ViewModels.Addresses;
using Xamarin.Essentials;
using ValriVio.UI.Effects;
using ValriVio.UI.Views;
using ValriVio.UI.Pages.Addresses.Projects;
using MvvmCross.Binding.BindingContext;

namespace ValriVio.UI.Pages.Addresses
{
    public partial class AddressDetailsView : ContentView
    {
        public static readonly BindableProperty IsDocumentsTabProperty = BindableProperty.Create(nameof(IsDocumentsTab), typeof(bool), typeof(AddressDetailsView));

        private DataTemplate CreateDetailItemTemplate()
        {
            // The factory runs for each displayed item, so every row gets its own labels, and the
            // string bindings resolve against that item's binding context.
            return new DataTemplate(() =>
            {
                var titleLabel = new Label
                {
                    MinimumWidthRequest = 140d,
                    WidthRequest = 140d,
                    HeightRequest = (double)FindResource("SizeCheckBox"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("ColorTextPrimary")
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");

                var valueLabel = new ExtendedLabel
                {
                    TextColor = (Color)FindResource("ColorAccent")
                };
                valueLabel.SetBinding(Label.TextProperty, "Value");
                valueLabel.SetBinding(ExtendedLabel.TapCommandProperty, "ActionCommand");
                // Binding IsEnabled to IsActionable stops taps on items that have no action.
                valueLabel.SetBinding(VisualElement.IsEnabledProperty, "IsActionable");
                valueLabel.Effects.Add(new TransparentSelectableEffect
                {
                    IsBorderless = false,
                    Color = (Color)FindResource("ColorEffectRipple")
                });

                var itemLayout = new StackLayout
                {
                    Spacing = 4d,
                    Padding = new Thickness(0d),
                    Orientation = StackOrientation.Horizontal
                };
                itemLayout.Children.Add(titleLabel);
                itemLayout.Children.Add(valueLabel);
                return itemLayout;
            });
        }

        private object FindResource(string key)
        {
            // The view's own dictionary is checked first, so a key defined there overrides the
            // application-level value with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // If neither dictionary has the key, the indexer throws instead of returning null.
            return Application.Current.Resources[key];
        }
    }
}
