/*
 * Builds the address list view in code instead of XAML. It first fills the view's resource
 * dictionary with converters and per-platform sizes, then lays a placeholder grid and the main
 * grid over each other in an absolute layout. The main grid holds a mode selector, an
 * expand/collapse button, a search bar and a Telerik list that is grouped by CharacterGroup and
 * filtered through a bound delegate. Most bindings read binding-context properties such as IsBusy
 * and DisplayedContacts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ValriVio.UI.Effects;
using ValriVio.UI.ValueConverters;
using ValriVio.UI.Views;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Xamarin.Forms;

namespace ValriVio.UI.Pages.Addresses
{
    public partial class AddressesListView : ContentView
    {
        /// <summary>
        /// These fields are assigned only at the end of InitializeComponent, so they stay null
        /// until it has run.
        /// </summary>
        private AddressesListView Root;
        private Grid gridContainer;
        private Label labelModeSelector;
        private ExtendedLabel labelExpandCollapse;
        private RadListView listView;

        /// <summary>
        /// Resources are added before any element is built because later GetStaticResource calls
        /// for keys like SizeColumnLeft and MarginDefaultLeft read this new dictionary.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("enumToVisibilityConverter", new EnumViewModeConverter());

            var sourceToFormVisibility = new EnumerableTemplatedConverter<bool>
            {
                Empty = true,
                NotEmpty = false
            };
            resources.Add("SourceToFormVisiblity", sourceToFormVisibility);

            var listModeToIcon = new AddressesListModeTemplatedConverter<string>
            {
                Default = "\uF0B0",
                Addresses = "\uF015",
                Persons = "\uF505",
                Employees = "\uF007"
            };
            resources.Add("ListModeToIcon", listModeToIcon);

            resources.Add("ListItemTypeToIcon", new AddressItemTableTemplatedConverter<string>
            {
                QAdressDbf = "\uF015",
                QAdressAqbez = "\uF505",
                DomPersDb = "\uF007"
            });

            var sizeColumnLeft = new OnPlatform<GridLength>();
            sizeColumnLeft.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "36" });
            sizeColumnLeft.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "56" });
            resources.Add("SizeColumnLeft", sizeColumnLeft);

            var marginDefaultLeft = new OnPlatform<Thickness>();
            marginDefaultLeft.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "8,0,0,0" });
            marginDefaultLeft.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "8,0,0,0" });
            resources.Add("MarginDefaultLeft", marginDefaultLeft);

            resources.Add("CellFitWidthConverter", new CellFitWidthConverter());

            resources.Add("OfflineStatusToIconColor", new BooleanTemplatedConverter<Color>
            {
                True = GetStaticResource<Color>("ColorPrimary"),
                False = GetStaticResource<Color>("ColorTextPrimaryLight")
            });

            resources.Add("OfflineStatusToTextColor", new BooleanTemplatedConverter<Color>
            {
                True = GetStaticResource<Color>("ColorPrimary"),
                False = GetStaticResource<Color>("ColorTextPrimary")
            });

            var notConverter = GetStaticResource<IValueConverter>("Not");
            var fontAwesome = GetStaticResource<string>("fontAwesome5");

            var absoluteLayout = new AbsoluteLayout { Padding = new Thickness(0) };

            // Placeholder shown while loading or when no data is available
            var placeholderLoading = new Grid();
            AbsoluteLayout.SetLayoutFlags(placeholderLoading, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(placeholderLoading, new Rectangle(0, 0, 1, 1));
            placeholderLoading.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayedContacts", converter: sourceToFormVisibility));
            placeholderLoading.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            placeholderLoading.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            placeholderLoading.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var labelSymbol = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                TextColor = GetStaticResource<Color>("ColorTextPrimaryLight"),
                FontFamily = fontAwesome,
                Text = "\uF2BB"
            };
            labelSymbol.FontSize = Device.GetNamedSize(NamedSize.Large, labelSymbol);
            Grid.SetColumn(labelSymbol, 0);
            Grid.SetRow(labelSymbol, 0);
            placeholderLoading.Children.Add(labelSymbol);

            var labelLoading = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = GetStaticResource<Color>("ColorTextPrimaryLight")
            };
            labelLoading.FontSize = Device.GetNamedSize(NamedSize.Medium, labelLoading);
            labelLoading.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
            labelLoading.SetBinding(Label.TextProperty, new Binding("Resources[AddressesPageLabelLoading]"));
            Grid.SetColumn(labelLoading, 0);
            Grid.SetRow(labelLoading, 1);
            placeholderLoading.Children.Add(labelLoading);

            var labelLoadingError = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = GetStaticResource<Color>("ColorTextPrimaryLight")
            };
            labelLoadingError.FontSize = Device.GetNamedSize(NamedSize.Medium, labelLoadingError);
            labelLoadingError.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: notConverter));
            labelLoadingError.SetBinding(Label.TextProperty, new Binding("Resources[AddressesPageErrorNoData]"));
            Grid.SetColumn(labelLoadingError, 0);
            Grid.SetRow(labelLoadingError, 1);
            placeholderLoading.Children.Add(labelLoadingError);

            absoluteLayout.Children.Add(placeholderLoading);

            // Main content
            var container = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0)
            };
            AbsoluteLayout.SetLayoutFlags(container, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(container, new Rectangle(0, 0, 1, 1));
            container.RowDefinitions.Add(new RowDefinition { Height = GetStaticResource<GridLength>("SizeToolbarLarge") });
            container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = GetStaticResource<GridLength>("SizeColumnLeft") });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var labelModeIcon = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = GetStaticResource<Color>("ColorTextPrimary"),
                FontFamily = fontAwesome,
                Margin = GetStaticResource<Thickness>("MarginDefaultLeft")
            };
            labelModeIcon.FontSize = Device.GetNamedSize(NamedSize.Medium, labelModeIcon);
            labelModeIcon.SetBinding(Label.TextProperty, new Binding("SelectedMode", BindingMode.OneWay, listModeToIcon));
            Grid.SetRow(labelModeIcon, 0);
            Grid.SetColumn(labelModeIcon, 0);
            container.Children.Add(labelModeIcon);

            var modeSelectorLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                TextColor = GetStaticResource<Color>("ColorTextPrimary")
            };
            modeSelectorLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, modeSelectorLabel);
            modeSelectorLabel.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: notConverter));
            var modeNameSpan = new Span();
            modeNameSpan.SetBinding(Span.TextProperty, new Binding("SelectedModeName", BindingMode.OneWay));
            var modeNameText = new FormattedString();
            modeNameText.Spans.Add(modeNameSpan);
            modeSelectorLabel.FormattedText = modeNameText;
            Grid.SetRow(modeSelectorLabel, 0);
            Grid.SetColumn(modeSelectorLabel, 1);
            container.Children.Add(modeSelectorLabel);

            var modeSelectorTapArea = new BoxView();
            Grid.SetRow(modeSelectorTapArea, 0);
            Grid.SetColumn(modeSelectorTapArea, 0);
            Grid.SetColumnSpan(modeSelectorTapArea, 2);
            var selectModeTap = new TapGestureRecognizer();
            selectModeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectModeCommand"));
            modeSelectorTapArea.GestureRecognizers.Add(selectModeTap);
            modeSelectorTapArea.Effects.Add(new TransparentSelectableEffect
            {
                IsBorderless = false,
                Color = GetStaticResource<Color>("ColorEffectRipple")
            });
            container.Children.Add(modeSelectorTapArea);

            var expandCollapseLabel = new ExtendedLabel
            {
                WidthRequest = GetStaticResource<double>("SizeButtonIconSmall"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                TextColor = GetStaticResource<Color>("ColorTextPrimary"),
                Text = "\uF0D7",
                FontFamily = fontAwesome
            };
            expandCollapseLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, expandCollapseLabel);
            expandCollapseLabel.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: notConverter));
            expandCollapseLabel.SetBinding(ExtendedLabel.TapCommandProperty, new Binding("ExpandCollapseListCommand", source: this));
            expandCollapseLabel.Effects.Add(new TransparentSelectableEffect
            {
                IsBorderless = false,
                Color = GetStaticResource<Color>("ColorEffectRipple")
            });
            Grid.SetRow(expandCollapseLabel, 0);
            Grid.SetColumn(expandCollapseLabel, 2);
            container.Children.Add(expandCollapseLabel);

            var headerBorder = new BoxView { Color = GetStaticResource<Color>("ColorEffectBorder") };
            Grid.SetRow(headerBorder, 1);
            Grid.SetColumnSpan(headerBorder, 4);
            container.Children.Add(headerBorder);

            var searchBarFilterByName = new SearchBar
            {
                TextColor = GetStaticResource<Color>("ColorTextPrimary")
            };
            searchBarFilterByName.SetBinding(SearchBar.PlaceholderProperty, new Binding("Resources[AddressesPagePlaceholderFilter]"));
            searchBarFilterByName.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: notConverter));
            searchBarFilterByName.SetBinding(SearchBar.TextProperty, new Binding("FilterText"));
            searchBarFilterByName.Effects.Add(new NoBordersEffect());
            searchBarFilterByName.Effects.Add(new SearchBarColorEffect { BackgroundColor = Color.Transparent });
            Grid.SetRow(searchBarFilterByName, 2);
            Grid.SetColumnSpan(searchBarFilterByName, 4);
            container.Children.Add(searchBarFilterByName);

            var searchBorder = new BoxView { Color = GetStaticResource<Color>("ColorEffectBorder") };
            Grid.SetRow(searchBorder, 3);
            Grid.SetColumnSpan(searchBorder, 4);
            container.Children.Add(searchBorder);

            var contactsList = new RadListView
            {
                IsPullToRefreshEnabled = true,
                SelectionGesture = SelectionGesture.Tap
            };
            contactsList.SetBinding(RadListView.ItemsSourceProperty, new Binding("DisplayedContacts"));
            contactsList.SetBinding(RadListView.IsPullToRefreshActiveProperty, new Binding("IsBusy"));
            contactsList.SelectionChanged += Handle_SelectionChanged;
            contactsList.GroupHeaderTapped += Handle_GroupHeaderTapped;
            contactsList.Effects.Add(new RadListViewColorEffect
            {
                BackgroundColor = GetStaticResource<Color>("ColorBackgroundLight"),
                IndicatorColor = GetStaticResource<Color>("ColorAccent")
            });
            contactsList.Effects.Add(new RadListViewPullToRefreshFixEffect());

            var refreshCommand = new ListViewUserCommand { Id = CommandId.PullToRefreshRequested };
            refreshCommand.SetBinding(ListViewUserCommand.CommandProperty, new Binding("RefreshCommand"));
            contactsList.Commands.Add(refreshCommand);

            var filterDescriptor = new DelegateFilterDescriptor();
            filterDescriptor.PropertyChanged += Handle_FilterDescriptorPropertyChanged;
            filterDescriptor.SetBinding(DelegateFilterDescriptor.FilterProperty, new Binding("FilterFunction"));
            contactsList.FilterDescriptors.Add(filterDescriptor);

            contactsList.GroupDescriptors.Add(new PropertyGroupDescriptor { PropertyName = "CharacterGroup" });

            contactsList.GroupHeaderTemplate = CreateGroupHeaderTemplate();

            contactsList.GroupHeaderStyle = new ListViewGroupStyle
            {
                BackgroundColor = GetStaticResource<Color>("ColorEffectBorderLight")
            };

            contactsList.SelectedItemStyle = new ListViewItemStyle
            {
                BackgroundColor = GetStaticResource<Color>("ColorAccentTransparent"),
                TextCellTextColor = GetStaticResource<Color>("ColorTextPrimary"),
                BorderColor = GetStaticResource<Color>("ColorAccent"),
                BorderLocation = Location.All,
                BorderWidth = 3
            };

            contactsList.ItemTemplate = CreateItemTemplate();

            Grid.SetRow(contactsList, 4);
            Grid.SetColumnSpan(contactsList, 4);
            container.Children.Add(contactsList);

            absoluteLayout.Children.Add(container);

            Root = this;
            gridContainer = container;
            labelModeSelector = modeSelectorLabel;
            labelExpandCollapse = expandCollapseLabel;
            listView = contactsList;

            Content = absoluteLayout;
        }

        /// <summary>
        /// Looks the key up in the view's own resources first and then in the application's, and
        /// throws KeyNotFoundException if neither has it.
        /// </summary>
        private T GetStaticResource<T>(string key)
        {
            object value;
            var applicationResources = Application.Current?.Resources;
            // The application dictionary is consulted only after a local miss, and a null
            // application dictionary counts as a miss.
            if (!Resources.TryGetValue(key, out value)
                && (applicationResources == null || !applicationResources.TryGetValue(key, out value)))
            {
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            if (value is T typedValue)
            {
                return typedValue;
            }

            // Per-platform entries need this path: SizeColumnLeft holds an OnPlatform<GridLength>,
            // whose implicit operator returns 36 on iOS or 56 on Android.
            var implicitConversion = value?.GetType().GetRuntimeMethods()
                .FirstOrDefault(m => m.IsStatic && m.Name == "op_Implicit" && m.ReturnType == typeof(T));
            if (implicitConversion != null)
            {
                return (T)implicitConversion.Invoke(null, new[] { value });
            }

            // Any other mismatch throws InvalidCastException here.
            return (T)value;
        }

        /// <summary>
        /// Builds one address row: the table type icon and the displayed name, both coloured by
        /// the offline status.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            // The factory runs for each created cell, so each row repeats these lookups, which
            // rely on InitializeComponent having already filled Resources.
            return new DataTemplate(() =>
            {
                var grid = new Grid { ColumnSpacing = 0 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GetStaticResource<GridLength>("SizeColumnLeft") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var iconLabel = new Label
                {
                    Margin = GetStaticResource<Thickness>("MarginDefaultLeft"),
                    HeightRequest = GetStaticResource<GridLength>("SizeToolbar").Value,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontFamily = GetStaticResource<string>("fontAwesome5"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                iconLabel.SetBinding(Label.TextProperty, new Binding("TableType", converter: GetStaticResource<IValueConverter>("ListItemTypeToIcon")));
                iconLabel.SetBinding(Label.TextColorProperty, new Binding("IsOfflineEnabled", converter: GetStaticResource<IValueConverter>("OfflineStatusToIconColor")));
                grid.Children.Add(iconLabel);

                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The name goes in column 1, while the icon stays in the default column 0.
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding("DisplayedName"));
                nameLabel.SetBinding(Label.TextColorProperty, new Binding("IsOfflineEnabled", converter: GetStaticResource<IValueConverter>("OfflineStatusToTextColor")));
                grid.Children.Add(nameLabel);

                // The Telerik list view takes its row content as a ListViewTemplateCell.
                return new ListViewTemplateCell { View = grid };
            });
        }
    }
}
