/*
 * Keeps a Telerik grouped address list in step with an AdressesListViewModel. When the binding
 * context changes, the view subscribes to the view model's property changes, and it copies
 * SelectedItem into the list only when the item is present and passes every filter. List selection
 * events flow back to the view model, and a short delay on removal lets a following add cancel the
 * deselection. A label shows whether top-level groups are expanded and toggles them; on phones the
 * container is padded by the horizontal safe-area insets.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using ValriVio.Core.ViewModels;
using ValriVio.Core.ViewModels.Addresses;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Forms.Views;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Telerik.XamarinForms.DataControls.ListView;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class AddressesListView : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Last size handled by OnSizeAllocated, so repeated layout passes with the same size skip
        /// the inset update.
        /// </summary>
        double _lastWidth, _lastHeight;

        private AdressesListViewModel ViewModel { get; set; }

        public AddressesListView()
        {
            InitializeComponent();
        }

        private ICommand _expandCollapseListCommand;
        public ICommand ExpandCollapseListCommand
        {
            get
            {
                // Creates the command on first access and reuses it on later reads.
                return _expandCollapseListCommand ?? (_expandCollapseListCommand = new MvxCommand(ExpandCollapseList));
            }
        }

        /// <summary>
        /// The old handler is detached before the new one is attached, so a rebinding never leaves
        /// duplicate or stale subscriptions; a context of any other type throws
        /// InvalidCastException from the cast.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= Handle_ViewModelPropertyChanged;
                ViewModel = null;
            }

            if (BindingContext != null)
            {
                ViewModel = (AdressesListViewModel)BindingContext;
                ViewModel.PropertyChanged += Handle_ViewModelPropertyChanged;
            }

            base.OnBindingContextChanged();
        }

        void Handle_ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.SelectedItem))
            {
                InvalidateSelectedItem();
            }
            else if (e.PropertyName == nameof(ViewModel.DisplayedContacts))
            {
                InvalidateExpandCollapseLabel();
            }
        }

        /// <summary>
        /// Posts the re-check to the main thread, so it runs after the current filter change has
        /// been processed.
        /// </summary>
        void Handle_FilterDescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == DelegateFilterDescriptor.FilterProperty.PropertyName)
            {
                Device.BeginInvokeOnMainThread(InvalidateSelectedItem);
            }
        }

        /// <summary>
        /// Pushes the view model's selection into the list; the equality check stops the feedback
        /// from the list's SelectionChanged handler from writing the same value back again.
        /// </summary>
        void InvalidateSelectedItem()
        {
            var selection = ViewModel.SelectedItem;

            if (listView.SelectedItem == selection)
            {
                return;
            }

            // Scrolls first so the selected row is visible when it becomes selected.
            if (CanUpdateSelectedItem(selection))
            {
                listView.ScrollItemIntoView(selection);
                listView.SelectedItem = selection;
            }
            else
            {
                // The selection is null, missing from ItemsSource or filtered out, so any stale
                // highlight in the list is cleared instead.
                if (listView.SelectedItem != null)
                {
                    listView.SelectedItem = null;
                }
            }


            bool CanUpdateSelectedItem(AddressItemViewModel selection)
            {
                if (selection == null)
                {
                    return false;
                }

                if (listView.ItemsSource == null)
                {
                    return false;
                }

                // Cast throws if ItemsSource holds anything other than AddressItemViewModel.
                if (!listView.ItemsSource.Cast<AddressItemViewModel>().Contains(selection))
                {
                    return false;
                }

                if (listView.FilterDescriptors != null)
                {
                    foreach (var filterDescriptor in listView.FilterDescriptors)
                    {
                        if (!filterDescriptor.PassesFilter(selection))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Cancels a pending deselection when a new item is added to the list selection.
        /// </summary>
        private CancellationTokenSource _listViewCts;

        /// <summary>
        /// A swap of selection arrives as Remove then Add. Remove waits 50 ms before clearing the
        /// view model. If Add comes within that time, Cancel makes Task.Delay throw
        /// TaskCanceledException, so the view model never sees null, only the new item.
        /// </summary>
        async void Handle_SelectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                _listViewCts?.Cancel();
                if (args.NewItems != null && args.NewItems.Count > 0)
                {
                    if (listView.SelectedItem is AddressItemViewModel selectedItem)
                    {
                        ViewModel.SelectedItem = selectedItem;
                    }
                }
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removals raised from inside the Telerik data view's item property change are
                // ignored, so the view model keeps its selection.
                if (Environment.StackTrace.Contains("Telerik.XamarinForms.Common.Data.LocalDataSourceProvider.DataView_ItemPropertyChanged", StringComparison.InvariantCulture))
                {
                    return;
                }
                _listViewCts = new CancellationTokenSource();
                try
                {
                    await Task.Delay(50, _listViewCts.Token);
                    ViewModel.SelectedItem = null;
                }
                catch (TaskCanceledException)
                { }
            }
        }

        private const string FontAwesomeArrowDown = "\uF0D7";
        private const string FontAwesomeArrowRight = "\uF0DA";

        protected override void OnSizeAllocated(double width, double height)
        {
            // Zero or negative sizes occur before layout and carry no usable dimensions, so only
            // the base call runs.
            if (width <= 0 || height <= 0)
            {
                base.OnSizeAllocated(width, height);
                return;
            }
            if (_lastWidth == width && _lastHeight == height)
            {
                base.OnSizeAllocated(width, height);
                return;
            }
            _lastWidth = width;
            _lastHeight = height;

            // On phones, only the left and right insets are applied, so content clears side
            // notches while vertical padding stays zero.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                var insets = ViewModel.DeviceInfoAdapter.SafeAreaInsets;
                gridContainer.Padding = new Thickness(insets.Left, 0, insets.Right, 0);
            }

            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Toggles every group based on the top-level groups: if any is expanded, all collapse and
        /// the label becomes the right arrow; otherwise all expand and it becomes the down arrow.
        /// With no groups, the label is reset to the down arrow.
        /// </summary>
        void ExpandCollapseList()
        {
            var dataView = listView.GetDataView();
            if (!dataView.GetGroups().Any())
            {
                labelExpandCollapse.Text = FontAwesomeArrowDown;
                return;
            }

            if (dataView.GetGroups().Where(next => next.Level == 1).Any(next => dataView.GetIsExpanded(next)))
            {
                dataView.CollapseAll();
                labelExpandCollapse.Text = FontAwesomeArrowRight;
            }
            else
            {
                dataView.ExpandAll();
                labelExpandCollapse.Text = FontAwesomeArrowDown;
            }
        }

        /// <summary>
        /// Reads the current expansion state without changing it: down if any top-level group is
        /// open, right if all are closed.
        /// </summary>
        void InvalidateExpandCollapseLabel()
        {
            var dataView = listView.GetDataView();
            if (!dataView.GetGroups().Any())
            {
                labelExpandCollapse.Text = FontAwesomeArrowDown;
                return;
            }

            if (dataView.GetGroups().Where(next => next.Level == 1).Any(next => dataView.GetIsExpanded(next)))
            {
                labelExpandCollapse.Text = FontAwesomeArrowDown;
            }
            else
            {
                labelExpandCollapse.Text = FontAwesomeArrowRight;
            }
        }

        /// <summary>
        /// Tapping a header can change a group's expansion, so the label is recomputed.
        /// </summary>
        void Handle_GroupHeaderTapped(object sender, GroupHeaderTapEventArgs e)
        {
            InvalidateExpandCollapseLabel();
        }
    }
}
