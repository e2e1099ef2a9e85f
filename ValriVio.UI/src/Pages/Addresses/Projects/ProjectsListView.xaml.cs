/*
 * Keeps the selection of a grouped Telerik list in step with the view model's SelectedItem in both
 * directions, and drives one arrow label that shows or toggles the expanded state of the groups.
 * View model changes push the selection into the list only when the list can show that item. List
 * selection changes push back into the view model, and removals clear it after a short delay that
 * a following add cancels. The view model subscription follows BindingContext, and size changes on
 * phones pad the container by the horizontal safe-area insets.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using ValriVio.Core.ViewModels.Addresses.Projects;
using ValriVio.UI.Views;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValriVio.Core.Models.Device;
using Telerik.XamarinForms.Common.Data;

namespace ValriVio.UI.Pages.Addresses.Projects
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class ProjectsListView : ContentView
    {
        /// <summary>
        /// Last size handled by OnSizeAllocated, so a repeated call with the same size skips the
        /// padding update.
        /// </summary>
        double _lastWidth;
        double _lastHeight;
        ICommand _expandCollapseListCommand;
        /// <summary>
        /// Pending deferred clear of the view model selection; created on each Remove and cancelled
        /// on the next Add.
        /// </summary>
        CancellationTokenSource _listViewCts;

        /// <summary>
        /// Glyph shown in labelExpandCollapse when a top-level group is expanded or when there are
        /// no groups; the next glyph is shown when all are collapsed.
        /// </summary>
        const string FontAwesomeArrowDown = "\uF0D7";
        const string FontAwesomeArrowRight = "\uF0DA";

        ProjectsListViewModel ViewModel { get; set; }

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public ICommand ExpandCollapseListCommand =>
            _expandCollapseListCommand ?? (_expandCollapseListCommand = new MvxCommand(ExpandCollapseList));

        public ProjectsListView()
        {
            InitializeComponent();

            // XAML cannot call the template factories, so the list's templates are set here.
            listView.ItemTemplate = new DataTemplate(new ProjectItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
            listView.GroupHeaderTemplate = LoadDataTemplate();
        }

        protected override void OnBindingContextChanged()
        {
            // The old view model is unsubscribed before the new one is attached, so only the
            // current BindingContext raises into this view; a BindingContext of another type makes
            // the cast throw.
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= Handle_ViewModelPropertyChanged;
                ViewModel = null;
            }

            if (BindingContext != null)
            {
                ViewModel = (ProjectsListViewModel)BindingContext;
                ViewModel.PropertyChanged += Handle_ViewModelPropertyChanged;
            }

            base.OnBindingContextChanged();
        }

        void Handle_ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // DisplayedProjects changes can alter the groups, so only the arrow label is refreshed
            // for them.
            if (e.PropertyName == nameof(ProjectsListViewModel.SelectedItem))
                InvalidateSelectedItem();
            else if (e.PropertyName == nameof(ProjectsListViewModel.DisplayedProjects))
                InvalidateExpandCollapseLabel();
        }

        void Handle_FilterDescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changing a filter can hide the selected item, so the selection is rechecked on the
            // main thread.
            if (e.PropertyName == DelegateFilterDescriptor.FilterProperty.PropertyName)
                Device.BeginInvokeOnMainThread(() => InvalidateSelectedItem());
        }

        void InvalidateSelectedItem()
        {
            var selectedItem = ViewModel.SelectedItem;

            // Leaving an equal selection alone avoids scrolling again and raising another
            // selection change.
            if (listView.SelectedItem == selectedItem)
                return;

            if (CanUpdateSelectedItem(selectedItem))
            {
                listView.ScrollItemIntoView(selectedItem);
                listView.SelectedItem = selectedItem;
            }
            else
            {
                // When the item cannot be shown, only the list selection is cleared; the view
                // model keeps its value.
                if (listView.SelectedItem != null)
                    listView.SelectedItem = null;
            }

            //firewall for void selections on new items
            bool CanUpdateSelectedItem(ProjectItemViewModel selection)
            {
                // True only if the item is non-null, present in ItemsSource and passes every
                // filter descriptor; an item that is in the source but hidden by a filter gives
                // false.
                if (selection == null)
                    return false;

                if (listView.ItemsSource == null)
                    return false;

                if (!listView.ItemsSource.Cast<ProjectItemViewModel>().Contains(selection))
                    return false;

                if (listView.FilterDescriptors != null)
                {
                    foreach (var filterDescriptor in listView.FilterDescriptors)
                    {
                        // If one of the filters does not pass simply return
                        if (!filterDescriptor.PassesFilter(selection))
                            return false;
                    }
                }

                return true;
            }
        }

        async void Handle_SelectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                // A new selection cancels a pending clear from a preceding Remove, so replacing
                // one selection with another does not end with null in the view model.
                _listViewCts?.Cancel();

                var selectedItem = ViewModel.SelectedItem;

                if (args.NewItems == null || args.NewItems.Count == 0)
                    return;

                // Only ProjectItemViewModel selections are copied back to the view model.
                var selectedProject = listView.SelectedItem as ProjectItemViewModel;
                if (selectedProject != null)
                    ViewModel.SelectedItem = selectedProject;
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                var stackTrace = Environment.StackTrace;
                // A removal raised while the data source handles an item property change is
                // recognised from the call stack and ignored, keeping the view model selection.
                var containsFilterApplied = stackTrace.Contains("Telerik.XamarinForms.Common.Data.LocalDataSourceProvider.DataView_ItemPropertyChanged", StringComparison.InvariantCulture);
                if (containsFilterApplied)
                    return;

                _listViewCts = new CancellationTokenSource();
                try
                {
                    // If an Add arrives within these 50 ms, the cancellation ends the delay with
                    // TaskCanceledException, which is swallowed, and the clear is skipped.
                    await Task.Delay(50, _listViewCts.Token);

                    //ensure that view model selected item is empty on list view changes, this happens on items remove or search.
                    ViewModel.SelectedItem = null;
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Zero or negative sizes are passed to the base without being recorded as the last
            // size.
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

            // Top and bottom padding stay at zero; ViewModel must already be set here, because its
            // device adapter is read.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                var safeAreaInsets = ViewModel.DeviceInfoAdapter.SafeAreaInsets;
                gridContainer.Padding = new Thickness(safeAreaInsets.Left, 0, safeAreaInsets.Right, 0);
            }

            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Toggles all groups, judged only by top-level (Level 1) groups: if any is expanded, all
        /// collapse and the right arrow shows; otherwise all expand. With no groups, only the down
        /// arrow is set.
        /// </summary>
        void ExpandCollapseList()
        {
            var dataView = listView.GetDataView();
            var groups = dataView.GetGroups();

            if (!groups.Any())
            {
                labelExpandCollapse.Text = FontAwesomeArrowDown;
                return;
            }

            var visibleExpandedGroups = dataView
                                          .GetGroups()
                                          .Where(next => next.Level == 1)
                                          .Where(next => dataView.GetIsExpanded(next));

            if (visibleExpandedGroups.Any())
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
        /// Same test as ExpandCollapseList, but it only updates the label and leaves the groups
        /// unchanged.
        /// </summary>
        void InvalidateExpandCollapseLabel()
        {
            var dataView = listView.GetDataView();
            var groups = dataView.GetGroups();

            if (!groups.Any())
            {
                labelExpandCollapse.Text = FontAwesomeArrowDown;
                return;
            }

            var visibleExpandedGroups = dataView
                                          .GetGroups()
                                          .Where(next => next.Level == 1)
                                          .Where(next => dataView.GetIsExpanded(next));

            labelExpandCollapse.Text = visibleExpandedGroups.Any() ? FontAwesomeArrowDown : FontAwesomeArrowRight;
        }

        void Handle_GroupHeaderTapped(object sender, GroupHeaderTapEventArgs e)
        {
            // Tapping a header can expand or collapse one group, so the label is recomputed.
            InvalidateExpandCollapseLabel();
        }
    }
}
