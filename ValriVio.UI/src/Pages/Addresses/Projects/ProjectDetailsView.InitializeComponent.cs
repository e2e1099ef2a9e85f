/*
 * Builds the project details view in code: converters and item templates go into Resources, then
 * one grid stacks a header, a separator and two tabs sharing a row, shown or hidden through
 * IsDocumentsTab. Details sections hide when their bound collection is empty.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using ValriVio.UI.Pages.Addresses.Documents;
using ValriVio.UI.ValueConverters;
using ValriVio.UI.Views.Tree;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Projects
{
    public partial class ProjectDetailsView : ContentView
    {
        #region Fields

        private ContentView mainContentView;
        private ScrollView scrollViewDetails;
        private CachedImage cachedImageAddress;
        private FlexLayout addressesFlexLayout;

        #endregion

        #region Layout

        /// <summary>
        /// Resources is assigned before the layout is built, so GetStaticResource can also find
        /// keys defined here.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);

            var enumerableToVisibility = new EnumerableTemplatedConverter<bool>
            {
                Empty = false,
                NotEmpty = true
            };
            var scrollViewMargins = new Thickness(16d, 0d);

            var resources = new ResourceDictionary
            {
                { "AddressCellFitWidthConverter", new CellFitWidthConverter() },
                { "ColorToForms", new ColorToFormsConverter() },
                { "EnumerableToVisibility", enumerableToVisibility },
                {
                    "ProjectItemTypeToIcon",
                    new ProjectTypeTemplatedConverter<string>
                    {
                        DQ = "\uF0C8",
                        RQ = "\uF151",
                        PQ = "\uF111"
                    }
                },
                {
                    "NullableToVisibility",
                    new ObjectNullableTemplatedConverter<bool>
                    {
                        Null = false,
                        NotNull = true
                    }
                },
                { "ScrollViewMargins", scrollViewMargins }
            };

            var dataTemplateDetailItem = CreateDetailItemTemplate();
            resources.Add("DataTemplateDetailItem", dataTemplateDetailItem);

            // The address detail rows have the same shape as the project detail rows.
            var dataTemplateAddressDetailItem = CreateDetailItemTemplate();
            resources.Add("DataTemplateAddressDetailItem", dataTemplateAddressDetailItem);

            var dataTemplateAddressItem = CreateAddressItemTemplate();
            resources.Add("DataTemplateAddressItem", dataTemplateAddressItem);

            var dataTemplateObjectItem = new DataTemplate();
            var objectItemLoader = new ObjectItemTemplateLoader
            {
                parentValues = new object[] { dataTemplateObjectItem, resources, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)dataTemplateObjectItem).LoadTemplate = objectItemLoader.LoadDataTemplate;
            resources.Add("DataTemplateObjectItem", dataTemplateObjectItem);

            Resources = resources;

            mainContentView = this;
            nameScope.RegisterName("mainContentView", this);

            // Root layout: header, separator line, then details or documents
            var rootGrid = new Grid
            {
                ColumnSpacing = 0d,
                RowSpacing = 0d,
                Padding = new Thickness(0d)
            };
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerView = new DetailsHeaderView();
            headerView.SetValue(DetailsHeaderView.ModeProperty, DetailsHeaderViewMode.Projects);
            headerView.SetBinding(DetailsHeaderView.IsDocumentsTabProperty, new Binding("IsDocumentsTab", source: this));
            headerView.SetBinding(DetailsHeaderView.SwitchTabCommandProperty, new Binding("SwitchTabCommand", source: this));
            rootGrid.Children.Add(headerView);

            var headerSeparator = new BoxView
            {
                HeightRequest = 1d,
                Color = (Color)GetStaticResource("ColorEffectBorder")
            };
            Grid.SetColumn(headerSeparator, 0);
            Grid.SetRow(headerSeparator, 1);
            rootGrid.Children.Add(headerSeparator);

            // Details tab
            var refreshView = new RefreshView
            {
                RefreshColor = (Color)GetStaticResource("ColorAccent")
            };
            Grid.SetColumn(refreshView, 0);
            Grid.SetRow(refreshView, 2);
            refreshView.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsDocumentsTab", converter: (IValueConverter)GetStaticResource("Not"), source: this));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            scrollViewDetails = new ScrollView
            {
                Padding = new Thickness(0d),
                Orientation = ScrollOrientation.Vertical
            };
            nameScope.RegisterName("scrollViewDetails", scrollViewDetails);
            scrollViewDetails.SizeChanged += OnDetailsContainerSizeChanged;

            var detailsContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 12d,
                Padding = new Thickness(0d, 12d)
            };

            var detailsLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)GetStaticResource("ColorTextPrimaryLight"),
                Margin = scrollViewMargins
            };
            detailsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Details", converter: enumerableToVisibility));
            detailsLabel.SetBinding(Label.TextProperty, "Resources[ProjectsPageLabelProjectDetails]");
            detailsContainer.Children.Add(detailsLabel);

            var detailsList = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0d,
                Padding = scrollViewMargins
            };
            detailsList.SetBinding(VisualElement.IsVisibleProperty, new Binding("Details", converter: enumerableToVisibility));
            detailsList.SetBinding(BindableLayout.ItemsSourceProperty, "Details");
            BindableLayout.SetItemTemplate(detailsList, dataTemplateDetailItem);
            detailsContainer.Children.Add(detailsList);

            cachedImageAddress = new CachedImage
            {
                HeightRequest = 160d,
                IsVisible = false,
                Margin = scrollViewMargins
            };
            nameScope.RegisterName("cachedImageAddress", cachedImageAddress);
            detailsContainer.Children.Add(cachedImageAddress);

            detailsContainer.Children.Add(CreateSeparator("Details", enumerableToVisibility));

            var addressesLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)GetStaticResource("ColorTextPrimaryLight"),
                Margin = scrollViewMargins
            };
            addressesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Addresses", converter: enumerableToVisibility));
            addressesLabel.SetBinding(Label.TextProperty, "Resources[ProjectsPageLabelProjectAddresses]");
            detailsContainer.Children.Add(addressesLabel);

            addressesFlexLayout = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                AlignItems = FlexAlignItems.Start,
                Margin = scrollViewMargins
            };
            nameScope.RegisterName("addressesFlexLayout", addressesFlexLayout);
            addressesFlexLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Addresses", converter: enumerableToVisibility));
            addressesFlexLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Addresses");
            BindableLayout.SetItemTemplate(addressesFlexLayout, dataTemplateAddressItem);
            detailsContainer.Children.Add(addressesFlexLayout);

            detailsContainer.Children.Add(CreateSeparator("Addresses", enumerableToVisibility));

            var objectsLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)GetStaticResource("ColorTextPrimaryLight"),
                Margin = scrollViewMargins
            };
            objectsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Objects", converter: enumerableToVisibility));
            objectsLabel.SetBinding(Label.TextProperty, "Resources[ProjectsPageLabelObjects]");
            detailsContainer.Children.Add(objectsLabel);

            var objectsList = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 16d,
                Padding = scrollViewMargins
            };
            objectsList.SetBinding(VisualElement.IsVisibleProperty, new Binding("Objects", converter: enumerableToVisibility));
            objectsList.SetBinding(BindableLayout.ItemsSourceProperty, "Objects");
            BindableLayout.SetItemTemplate(objectsList, dataTemplateObjectItem);
            detailsContainer.Children.Add(objectsList);

            detailsContainer.Children.Add(CreateSeparator("Objects", enumerableToVisibility));

            scrollViewDetails.Content = detailsContainer;
            refreshView.Content = scrollViewDetails;
            rootGrid.Children.Add(refreshView);

            // Documents tab
            var documentsGrid = new Grid
            {
                ColumnSpacing = 12d,
                RowSpacing = 0d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = scrollViewMargins
            };
            Grid.SetColumn(documentsGrid, 0);
            Grid.SetRow(documentsGrid, 2);
            documentsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDocumentsTab", source: this));
            documentsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            documentsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            documentsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)GetStaticResource("SizeButtonIcon")) });
            documentsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var documentsLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)GetStaticResource("ColorTextPrimaryLight")
            };
            Grid.SetRow(documentsLabel, 0);
            Grid.SetColumn(documentsLabel, 0);
            documentsLabel.SetBinding(Label.TextProperty, "Resources[ProjectsPageLabelDocuments]");
            var openDocumentsGesture = new TapGestureRecognizer();
            openDocumentsGesture.SetBinding(TapGestureRecognizer.CommandProperty, "OpenDocumentsCommand");
            documentsLabel.GestureRecognizers.Add(openDocumentsGesture);
            documentsGrid.Children.Add(documentsLabel);

            var navigationChainView = new AddressesBrowserNavigationChainView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(navigationChainView, 0);
            Grid.SetColumn(navigationChainView, 1);
            navigationChainView.SetBinding(BindingContextProperty, "DocumentsBrowserViewModel");
            documentsGrid.Children.Add(navigationChainView);

            var documentsBrowserView = new AddressesDocumentsBrowserView();
            Grid.SetRow(documentsBrowserView, 1);
            Grid.SetColumn(documentsBrowserView, 0);
            Grid.SetColumnSpan(documentsBrowserView, 2);
            documentsBrowserView.SetBinding(BindingContextProperty, "DocumentsBrowserViewModel");
            documentsGrid.Children.Add(documentsBrowserView);

            rootGrid.Children.Add(documentsGrid);

            Content = rootGrid;
        }

        private BoxView CreateSeparator(string visibilityPath, IValueConverter visibilityConverter)
        {
            var separator = new BoxView
            {
                HeightRequest = 1d,
                Color = (Color)GetStaticResource("ColorEffectBorder")
            };
            // Sharing its section's path, the separator hides with that section.
            separator.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath, converter: visibilityConverter));
            return separator;
        }

        /// <summary>
        /// The view's own Resources are searched before the application's, so a local key shadows a
        /// global one; a key in neither throws.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        #endregion
    }
}
