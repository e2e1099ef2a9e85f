/*
 * Builds the addresses list's row template in code once the view receives its view model. When
 * BindingContext becomes an AddressesListViewModel, the handler replaces listView's ItemTemplate
 * with a factory that makes one grid per row. Each grid holds an icon, an enriched bill account
 * number, a formatted title and a description, each bound by name to an AddressListViewItem
 * property. Tapping a row runs the view model's SelectItemCommand with that row's grid as the
 * parameter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using ValriVio.UI.Resources;
using ValriVio.UI.Themes;
using ValriVio.UI.Views;

using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;

using Telerik.XamarinForms.DataControls.ListView;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ValriVio.UI.ViewModels.Addresses;

namespace ValriVio.UI.Pages.Addresses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class AddressesListView : ContentView
    {
        public AddressesListView()
        {
            InitializeComponent();

            // The template needs the view model's command, so it is built when a binding context
            // arrives rather than in the constructor.
            BindingContextChanged += AddressesListView_BindingContextChanged;
        }

        private void AddressesListView_BindingContextChanged(object sender, EventArgs e)
        {
            var viewModel = BindingContext as AddressesListViewModel;

            // A null context or one of any other type returns early and leaves the previously set
            // template in place.
            if (viewModel == null)
            {
                return;
            }

            // Every change to a matching view model swaps in a fresh template, and the list calls
            // this factory once for each row it creates.
            listView.ItemTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    ColumnSpacing = 8,
                    Padding = new Thickness(Sizes_Thickness.Px8, Sizes_Thickness.Px4),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                    }
                };

                Image imageIcon = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = Sizes_Icons.Small,
                    WidthRequest = Sizes_Icons.Small,
                };
                // These binding paths are relative to the row's own context, which the template
                // binding at the end of this method makes the list item.
                imageIcon.SetBinding(Image.SourceProperty, AddressListViewItem.ICON_BINDING_NAME);
                grid.Append(imageIcon, 0, 1);

                Label labelEnrichedBillAccountNumber = new Label
                {
                    Style = MobileStyles[Styles.OrangeMediumNotBoldLabel],
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                labelEnrichedBillAccountNumber.SetBinding(Label.TextProperty, AddressListViewItem.ENRICHED_BILL_ACCOUNT_NUMBER_BINDING_NAME);
                grid.Append(labelEnrichedBillAccountNumber, 0, 1, 1, 2);

                ExtendedLabel labelTitle = new ExtendedLabel
                {
                    Style = MobileStyles[Styles.PrimaryMediumLabel],
                };
                labelTitle.SetBinding(ExtendedLabel.FormattedTextProperty, AddressListViewItem.TITLE_BINDING_NAME);
                grid.Append(labelTitle, 1, 3, 0, 1);

                Label labelDescription = new Label
                {
                    Style = MobileStyles[Styles.GreyMediumLabel],
                };
                labelDescription.SetBinding(Label.TextProperty, AddressListViewItem.DESCRIPTION_BINDING_NAME);
                grid.Append(labelDescription, 1, 3, 1, 2);

                // As a dynamic resource, the row background follows later changes to that resource
                // value instead of keeping the value from when the row was built.
                grid.SetDynamicResource(BackgroundColorProperty, Colors.PrimaryBackgroundColor);

                // With the grid as parameter, the command can reach the tapped row's item through
                // the grid's BindingContext.
                var tapGestureRecognizer = new TapGestureRecognizer { CommandParameter = grid };
                // The path starts at this view's BindingContext, the view model, rather than the
                // row item that the template binding below sets on each row.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding($"BindingContext.{nameof(AddressesListViewModel.SelectItemCommand)}", source: this));
                grid.GestureRecognizers.Add(tapGestureRecognizer);

                return grid;
            });
            // Gives each created row the list item itself as its BindingContext, so the
            // item-relative paths above resolve against that item.
            listView.ItemTemplate.SetBinding(BindingContextProperty, new Binding("."));
        }
    }
}
