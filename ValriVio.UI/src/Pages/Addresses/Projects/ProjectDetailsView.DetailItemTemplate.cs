/*
 * Builds the row template used to show detail items, pairing a fixed-width title with a tappable
 * value bound to each item's Title, Value, ActionCommand and IsActionable properties, and declares
 * the IsDocumentsTab bindable property.
 */
using ValriVio.UI.Effects;
using ValriVio.UI.Views;
using Xamarin.Forms;

namespace ValriVio.UI.Pages.Addresses.Projects
{
    public partial class ProjectDetailsView : ContentView
    {
        public static readonly BindableProperty IsDocumentsTabProperty = BindableProperty.Create(
            nameof(IsDocumentsTab), typeof(bool), typeof(ProjectDetailsView), defaultBindingMode: BindingMode.OneWay);

        // Row template for a single detail item: title on the left, actionable value on the right.
        private static DataTemplate CreateDetailItemTemplate()
        {
            // The factory runs once per row, so every row gets its own labels, with resources read
            // when it is created.
            return new DataTemplate(() =>
            {
                var titleLabel = new Label
                {
                    MinimumWidthRequest = 140,
                    WidthRequest = 140,
                    HeightRequest = (double) Application.Current.Resources["SizeCheckBox"],
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color) Application.Current.Resources["ColorTextPrimary"]
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");

                var valueLabel = new ExtendedLabel
                {
                    TextColor = (Color) Application.Current.Resources["ColorAccent"]
                };
                valueLabel.SetBinding(Label.TextProperty, "Value");
                valueLabel.SetBinding(ExtendedLabel.TapCommandProperty, "ActionCommand");
                // Binding IsEnabled to IsActionable turns off the value's tap for items that have
                // no action.
                valueLabel.SetBinding(VisualElement.IsEnabledProperty, "IsActionable");
                valueLabel.Effects.Add(new TransparentSelectableEffect
                {
                    IsBorderless = false,
                    Color = (Color) Application.Current.Resources["ColorEffectRipple"]
                });

                // The 140-wide title keeps the values lined up in one column across rows.
                return new StackLayout
                {
                    Spacing = 4,
                    Padding = new Thickness(0),
                    Orientation = StackOrientation.Horizontal,
                    Children = { titleLabel, valueLabel }
                };
            });
        }
    }
}
