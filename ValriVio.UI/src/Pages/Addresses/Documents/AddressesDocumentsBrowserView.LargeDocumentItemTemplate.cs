/*
 * Builds the large card cell used by the documents browser. Each cell is a fixed 176-unit-high
 * layer holding a swipe context menu whose content is a three-row grid: a preview area, the
 * document name, and a changed-on line, with an action menu glyph on the right. Widths follow the
 * container's width through a converter, and colours, fonts and converters come from
 * GetStaticResource, which checks this view's resources before the application's. Tap, image-load
 * and action-menu events route to handlers on the same partial class.
 */
using System;

using ContextMenu;

using FFImageLoading.Forms;

using ValriVio.Core.ViewModels.Addresses.Documents;
using ValriVio.UI.Effects;
using ValriVio.UI.Views;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Documents
{
	public partial class AddressesDocumentsBrowserView : ContentView
	{
		private DataTemplate CreateLargeDocumentItemTemplate()
		{
			// The factory runs once per realised cell, so every cell gets its own element tree and
			// its own event subscriptions.
			return new DataTemplate(() =>
			{
				var cellLayout = new AbsoluteLayout { HeightRequest = 176 };
				cellLayout.SetBinding(VisualElement.WidthRequestProperty, CreateFitWidthBinding());

				var contextMenuView = new ExtendedSideContextMenuView
				{
					HeightRequest = 176,
					ContextTemplate = GetStaticResource<DataTemplate>("TemplateSwipeMenu")
				};
				// Proportional bounds (0,0,1,1) with the All flag stretch the context menu over
				// the whole cell layout.
				AbsoluteLayout.SetLayoutBounds(contextMenuView, new Rectangle(0, 0, 1, 1));
				AbsoluteLayout.SetLayoutFlags(contextMenuView, AbsoluteLayoutFlags.All);

				// Row heights 120 plus two auto rows fit inside the 176 cell; column 1 is
				// auto-sized so only the 48-wide action glyph takes space beside the star column.
				var grid = new Grid
				{
					HeightRequest = 176,
					Padding = new Thickness(1, 0, 0, 0),
					ColumnSpacing = 4,
					RowSpacing = 0,
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(120) },
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					}
				};
				grid.SetBinding(VisualElement.WidthRequestProperty, CreateFitWidthBinding());

				var cellTap = new TapGestureRecognizer();
				cellTap.Tapped += CellItemView_Tapped;
				grid.GestureRecognizers.Add(cellTap);

				var labelIcon = new Label
				{
					StyleId = "labelIcon",
					HeightRequest = 120,
					TextColor = GetStaticResource<Color>("ColorAccent"),
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = 80,
					FontFamily = GetStaticResource<string>("fontAwesome5Regular")
				};
				// The icon, the image and the offline marker all sit in row 0 spanning both
				// columns, so they stack with later children drawn on top.
				Grid.SetColumn(labelIcon, 0);
				Grid.SetRow(labelIcon, 0);
				Grid.SetColumnSpan(labelIcon, 2);
				labelIcon.SetBinding(Label.TextProperty, new Binding("FileExtension", converter: GetStaticResource<IValueConverter>("FileExtensionToIcon")));
				grid.Children.Add(labelIcon);

				// The image starts hidden, leaving the extension icon visible beneath it until
				// something else changes IsVisible.
				var cachedImage = new CachedImage
				{
					StyleId = "cachedImage",
					BackgroundColor = Color.Azure,
					HeightRequest = 120,
					DownsampleToViewSize = true,
					HorizontalOptions = LayoutOptions.Center,
					Aspect = Aspect.AspectFit,
					IsVisible = false
				};
				Grid.SetColumn(cachedImage, 0);
				Grid.SetRow(cachedImage, 0);
				Grid.SetColumnSpan(cachedImage, 2);
				cachedImage.SetBinding(CachedImage.SourceProperty, "ImagePath");
				cachedImage.Success += Handle_DocumentImageLoadedSuccessfully;
				grid.Children.Add(cachedImage);

				var offlineMarkerLayout = new AbsoluteLayout { HeightRequest = 120 };
				Grid.SetColumn(offlineMarkerLayout, 0);
				Grid.SetRow(offlineMarkerLayout, 0);
				Grid.SetColumnSpan(offlineMarkerLayout, 2);

				var offlineMarkerLabel = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					Text = "\uF0C2",
					FontSize = 16,
					FontFamily = GetStaticResource<string>("fontAwesome5"),
					TextColor = Color.Red
				};
				AbsoluteLayout.SetLayoutFlags(offlineMarkerLabel, AbsoluteLayoutFlags.PositionProportional);
				// With PositionProportional, x=0 and y=1 pin the auto-sized marker to the
				// bottom-left corner of the 120-high preview layer.
				AbsoluteLayout.SetLayoutBounds(offlineMarkerLabel, new Rectangle(0, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				offlineMarkerLabel.SetBinding(VisualElement.IsVisibleProperty, "IsModifiedOffline");
				offlineMarkerLayout.Children.Add(offlineMarkerLabel);
				grid.Children.Add(offlineMarkerLayout);

				var labelName = new Label
				{
					StyleId = "labelName",
					Margin = new Thickness(4, 4, 0, 0),
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					TextColor = GetStaticResource<Color>("ColorTextPrimary"),
					LineBreakMode = LineBreakMode.MiddleTruncation,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
				};
				Grid.SetColumn(labelName, 0);
				Grid.SetRow(labelName, 1);
				labelName.SetBinding(Label.TextProperty, "Name");
				grid.Children.Add(labelName);

				var changedOnCaptionSpan = new Span();
				// Binds through the binding context's Resources indexer, so the caption comes from
				// whatever that indexer returns for this key.
				changedOnCaptionSpan.SetBinding(Span.TextProperty, "Resources[AddressesDocumentsPageLabelChangedOn]");

				var changedDateSpan = new Span();
				changedDateSpan.SetBinding(Span.TextProperty, new Binding("ChangedDate", stringFormat: "{0:dd MMM yyyy}"));

				var labelChangedOn = new Label
				{
					StyleId = "labelChangedOn",
					Margin = new Thickness(4, 0, 0, 0),
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					TextColor = GetStaticResource<Color>("ColorTextPrimary"),
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					FormattedText = new FormattedString
					{
						Spans =
						{
							changedOnCaptionSpan,
							new Span { Text = ": " },
							changedDateSpan
						}
					}
				};
				Grid.SetColumn(labelChangedOn, 0);
				Grid.SetRow(labelChangedOn, 2);
				grid.Children.Add(labelChangedOn);

				var actionMenuLabel = new Label
				{
					HeightRequest = 48,
					WidthRequest = 48,
					TextColor = GetStaticResource<Color>("ColorTextPrimaryLight"),
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontFamily = GetStaticResource<string>("fontAwesome5"),
					Text = "\uF142"
				};
				Grid.SetColumn(actionMenuLabel, 1);
				Grid.SetRow(actionMenuLabel, 1);
				// Spanning rows 1 and 2 keeps the glyph vertically centred against both the name
				// and the changed-on line.
				Grid.SetRowSpan(actionMenuLabel, 2);

				var actionMenuTap = new TapGestureRecognizer();
				actionMenuTap.Tapped += CellItemActionMenu_Tapped;
				actionMenuLabel.GestureRecognizers.Add(actionMenuTap);

				actionMenuLabel.Effects.Add(new TransparentSelectableEffect
				{
					IsBorderless = true,
					Color = GetStaticResource<Color>("ColorEffectRipple")
				});
				grid.Children.Add(actionMenuLabel);

				// The grid becomes the menu's content view rather than a child of the cell, so
				// swipe handling wraps the whole card.
				contextMenuView.SetValue(BaseContextMenuView.ViewProperty, grid);
				cellLayout.Children.Add(contextMenuView);

				// Registering names on the cell root lets code find these four elements by name
				// from a cell instance; the names match their StyleId values.
				INameScope nameScope = new NameScope();
				NameScope.SetNameScope(cellLayout, nameScope);
				nameScope.RegisterName("labelIcon", labelIcon);
				nameScope.RegisterName("cachedImage", cachedImage);
				nameScope.RegisterName("labelName", labelName);
				nameScope.RegisterName("labelChangedOn", labelChangedOn);

				return cellLayout;
			});
		}

		private Binding CreateFitWidthBinding()
		{
			// The source is containerView, so every cell recomputes its width whenever the
			// container's Width changes, not the cell's own.
			return new Binding("Width",
				converter: GetStaticResource<IValueConverter>("DocumentCellFitWidthConverter"),
				converterParameter: "True",
				source: containerView);
		}

		private T GetStaticResource<T>(string key)
		{
			// Falls back to the application dictionary when this view has no resources or lacks
			// the key; a key absent from both is left to the application indexer.
			if (Resources == null || !Resources.TryGetValue(key, out var value))
				value = Application.Current.Resources[key];

			// OnPlatform<T> values return through its implicit conversion to T, yielding the
			// current platform's value.
			if (value is OnPlatform<T> onPlatform)
				return onPlatform;

			// A value of any other type that is not a T makes this cast throw
			// InvalidCastException.
			return (T)value;
		}
	}
}
