/*
 * Builds the data template for each address in the project details list. Each item is a vertical
 * stack whose width follows the addresses flex layout through a converter. It holds an underlined,
 * tappable title that runs the page-level open command, followed by the item's detail rows, which
 * use a shared template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValriVio.UI.Effects;
using ValriVio.UI.Views;

namespace ValriVio.UI.Pages.Addresses.Projects
{
	public partial class ProjectDetailsView : ContentView
	{
		private DataTemplate CreateAddressItemTemplate()
		{
			// The factory runs once per item, so each item gets its own controls, and the named
			// views and resources are looked up at that time.
			return new DataTemplate(() =>
			{
				var itemLayout = new StackLayout
				{
					Spacing = 12d,
					Padding = new Thickness(0d, 4d, 0d, 12d),
					Orientation = StackOrientation.Vertical
				};
				itemLayout.SetBinding(VisualElement.WidthRequestProperty, new Binding(
					"Width",
					converter: (IValueConverter)GetStaticResource("AddressCellFitWidthConverter"),
					converterParameter: "True",
					source: this.FindByName<View>("addressesFlexLayout")));

				var titleLabel = new ExtendedLabel
				{
					TextDecorations = TextDecorations.Underline,
					LineBreakMode = LineBreakMode.TailTruncation,
					TextColor = (Color)GetStaticResource("ColorTextPrimary")
				};
				titleLabel.SetBinding(Label.TextProperty, "Title");
				// Inside the template the label's context is the address item, so the command is
				// read from mainContentView's BindingContext instead.
				titleLabel.SetBinding(ExtendedLabel.TapCommandProperty, new Binding(
					"BindingContext.OpenAddressCommand",
					source: this.FindByName<View>("mainContentView")));
				// "." passes the whole address item as the command parameter.
				titleLabel.SetBinding(ExtendedLabel.TapCommandParameterProperty, ".");
				titleLabel.Effects.Add(new TransparentSelectableEffect
				{
					IsBorderless = false,
					Color = (Color)GetStaticResource("ColorEffectRipple")
				});
				itemLayout.Children.Add(titleLabel);

				var detailsLayout = new StackLayout
				{
					Spacing = 0d,
					Padding = new Thickness(0d),
					Orientation = StackOrientation.Vertical
				};
				detailsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Details");
				detailsLayout.SetValue(BindableLayout.ItemTemplateProperty, GetStaticResource("DataTemplateAddressDetailItem"));
				itemLayout.Children.Add(detailsLayout);

				return itemLayout;
			});
		}
	}
}
