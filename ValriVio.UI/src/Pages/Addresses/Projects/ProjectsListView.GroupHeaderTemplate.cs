/*
 * Builds in code a row template: a grid whose first column width and row height follow the bound
 * item's Level, then a fixed-width icon column and a star-sized title column. The icon label
 * changes its glyph with IsExpanded. Colors, sizes, margins, font family and converters are all
 * read from Application.Current.Resources, so those keys must exist before any row is created.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MvvmCross;

using ValriVio.Core.Models;
using ValriVio.Core.Services.Addresses;
using ValriVio.Core.ViewModels.Addresses.Projects;
using ValriVio.UI.Pages.Addresses;
using ValriVio.UI.Views;

namespace ValriVio.UI.Pages.Addresses.Projects
{
	public partial class ProjectsListView : ContentView
	{
		#region DataTemplates

		public DataTemplate LoadDataTemplate()
		{
			// The factory runs for each created cell, so every row gets its own grid and bindings.
			return new DataTemplate(() => {
				var grid = new Grid() { ColumnSpacing = 0 };

				var colLevel = new ColumnDefinition();
				// Indentation comes from this column: the converter maps Level to a width that
				// pushes the icon and title right.
				colLevel.SetBinding(ColumnDefinition.WidthProperty, new Binding("Level", converter: (IValueConverter)Application.Current.Resources["LevelToColumnWidth"]));
				grid.ColumnDefinitions.Add(colLevel);

				var colLogo = new ColumnDefinition() { Width = (Xamarin.Forms.GridLength)Application.Current.Resources["SizeColumnLeft"] };
				grid.ColumnDefinitions.Add(colLogo);

				var colText = new ColumnDefinition() { Width = (Xamarin.Forms.GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") };
				grid.ColumnDefinitions.Add(colText);

				var rowLevel = new RowDefinition();
				rowLevel.SetBinding(RowDefinition.HeightProperty, new Binding("Level", converter: (IValueConverter)Application.Current.Resources["LevelToColumnHeight"]));
				grid.RowDefinitions.Add(rowLevel);

				var labelLevel = new Label() { Text = "\uF0DA",
                                               TextColor = (Color)Application.Current.Resources["ColorTextPrimaryLight"], FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontFamily = (string)Application.Current.Resources["fontAwesome5"],
                                               Margin = (Xamarin.Forms.Thickness)Application.Current.Resources["MarginDefaultLeft"],
                                               HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center
                                             };
				labelLevel.SetValue(Grid.ColumnProperty, 1);
				// While IsExpanded is true the setter swaps in the second glyph; otherwise the
				// text set above returns.
				labelLevel.Triggers.Add(new DataTrigger(typeof(Label)) { Binding = new Binding("IsExpanded"), Value = "True", Setters = { new Setter() { Property = Label.TextProperty, Value = "\uF0D7" } } });
				grid.Children.Add(labelLevel);

				var labelTitle = new Label();
				labelTitle.SetValue(Grid.ColumnProperty, 2);
				// Binding "." shows the binding context itself, so the title is its ToString
				// result.
				labelTitle.SetBinding(Label.TextProperty, new Binding("."));
				labelTitle.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["ColorPrimary"]; labelTitle.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)); labelTitle.FontAttributes = FontAttributes.Bold;
                labelTitle.HorizontalTextAlignment = TextAlignment.Start; labelTitle.VerticalTextAlignment = TextAlignment.Center;
				grid.Children.Add(labelTitle);

				return grid;
			});
		}

		#endregion
	}
}
