/*
 * Builds the group-header template for the address list: a one-row grid with a fixed left column
 * for an expander glyph and a star column for the group title, all styled from named static
 * resources.
 */
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses
{
    public partial class AddressesListView : ContentView
	{
		private DataTemplate CreateGroupHeaderTemplate()
		{
			// The factory runs once per header, so each header gets its own grid, labels and
			// trigger.
			return new DataTemplate(() =>
			{
				var grid = new Grid { ColumnSpacing = 0 };
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GetStaticResource<GridLength>("SizeColumnLeft") });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = GetStaticResource<GridLength>("SizeToolbar") });

				var expanderLabel = new Label
				{
					Text = "\uF0DA",
					TextColor = GetStaticResource<Color>("ColorTextPrimaryLight"),
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontFamily = GetStaticResource<string>("fontAwesome5"),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					Margin = GetStaticResource<Thickness>("MarginDefaultLeft")
				};
				// When the bound IsExpanded value matches "True", the setter swaps the glyph, and
				// the original text returns once it no longer matches.
				var expandedTrigger = new DataTrigger(typeof(Label))
				{
					Binding = new Binding("IsExpanded"),
					Value = "True"
				};
				expandedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "\uF0D7" });
				expanderLabel.Triggers.Add(expandedTrigger);
				grid.Children.Add(expanderLabel);

				var titleLabel = new Label
				{
					TextColor = GetStaticResource<Color>("ColorPrimary"),
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalTextAlignment = TextAlignment.Center
				};
				// Binding to "." shows the header's binding context itself as the title.
				titleLabel.SetBinding(Label.TextProperty, new Binding("."));
				// Column 1 is the star column; the expander stays in default column 0.
				Grid.SetColumn(titleLabel, 1);
				grid.Children.Add(titleLabel);

				return grid;
			});
		}
	}
}
