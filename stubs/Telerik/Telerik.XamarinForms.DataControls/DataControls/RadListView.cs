// Stand-in for Telerik UI for Xamarin: RadListView, written from the app's calls (items source, filter
// and group descriptors, selection with SelectionChanged, group header taps, pull to refresh through a
// ListViewUserCommand, ScrollItemIntoView, GetDataView, templates and styles).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Telerik.XamarinForms.Common.Data;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls
{
    /// <summary>
    /// A list of items, filtered and grouped by its descriptors (see GetDataView), with one selected
    /// item. It keeps its items and state for real; whoever shows it reads GetDataView(), SelectedItem
    /// and the templates, and acts as the user through TapItem, TapGroupHeader and RequestPullToRefresh.
    /// </summary>
    public class RadListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadListView),
                propertyChanged: (bindable, oldValue, newValue) => ((RadListView)bindable)._dataView.Provider.Source = (IEnumerable)newValue);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadListView), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((RadListView)bindable).OnSelectedItemChanged(oldValue, newValue));

        public static readonly BindableProperty IsPullToRefreshEnabledProperty =
            BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(RadListView), false);

        /// <summary>True while a pull to refresh runs: the list sets it when pulled, the app clears it when done.</summary>
        public static readonly BindableProperty IsPullToRefreshActiveProperty =
            BindableProperty.Create(nameof(IsPullToRefreshActive), typeof(bool), typeof(RadListView), false, BindingMode.TwoWay);

        public static readonly BindableProperty SelectionGestureProperty =
            BindableProperty.Create(nameof(SelectionGesture), typeof(SelectionGesture), typeof(RadListView), SelectionGesture.Tap);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RadListView));

        public static readonly BindableProperty GroupHeaderTemplateProperty =
            BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(RadListView));

        public static readonly BindableProperty GroupHeaderStyleProperty =
            BindableProperty.Create(nameof(GroupHeaderStyle), typeof(ListViewGroupStyle), typeof(RadListView));

        public static readonly BindableProperty SelectedItemStyleProperty =
            BindableProperty.Create(nameof(SelectedItemStyle), typeof(ListViewItemStyle), typeof(RadListView));

        private readonly DataViewCollection _dataView;

        public RadListView()
        {
            FilterDescriptors = new ObservableCollection<FilterDescriptorBase>();
            GroupDescriptors = new ObservableCollection<GroupDescriptorBase>();
            Commands = new ObservableCollection<ListViewCommand>();
            _dataView = new DataViewCollection(FilterDescriptors, GroupDescriptors);
            _dataView.Rebuilt += (sender, e) => DropSelectionNotShown();

            FilterDescriptors.CollectionChanged += Descriptors_CollectionChanged;
            GroupDescriptors.CollectionChanged += Descriptors_CollectionChanged;
            Commands.CollectionChanged += Commands_CollectionChanged;
        }

        /// <summary>Raised with Remove for the item no longer selected, then Add for the newly selected one.</summary>
        public event NotifyCollectionChangedEventHandler SelectionChanged;

        /// <summary>Raised after a tapped group header has expanded or collapsed its group.</summary>
        public event EventHandler<GroupHeaderTapEventArgs> GroupHeaderTapped;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsPullToRefreshEnabled
        {
            get => (bool)GetValue(IsPullToRefreshEnabledProperty);
            set => SetValue(IsPullToRefreshEnabledProperty, value);
        }

        public bool IsPullToRefreshActive
        {
            get => (bool)GetValue(IsPullToRefreshActiveProperty);
            set => SetValue(IsPullToRefreshActiveProperty, value);
        }

        public SelectionGesture SelectionGesture
        {
            get => (SelectionGesture)GetValue(SelectionGestureProperty);
            set => SetValue(SelectionGestureProperty, value);
        }

        /// <summary>Makes each row; it may return a ListViewTemplateCell or a View.</summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>Makes each group header; its binding context is the group (a DataGroup).</summary>
        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        public ListViewGroupStyle GroupHeaderStyle
        {
            get => (ListViewGroupStyle)GetValue(GroupHeaderStyleProperty);
            set => SetValue(GroupHeaderStyleProperty, value);
        }

        public ListViewItemStyle SelectedItemStyle
        {
            get => (ListViewItemStyle)GetValue(SelectedItemStyleProperty);
            set => SetValue(SelectedItemStyleProperty, value);
        }

        /// <summary>Every item shown passes all of them; a change of any of their values filters again.</summary>
        public ObservableCollection<FilterDescriptorBase> FilterDescriptors { get; }

        /// <summary>One grouping level each, the first making the top-level groups.</summary>
        public ObservableCollection<GroupDescriptorBase> GroupDescriptors { get; }

        public ObservableCollection<ListViewCommand> Commands { get; }

        /// <summary>The item last asked for by ScrollItemIntoView.</summary>
        public object LastScrolledIntoViewItem { get; private set; }

        /// <summary>The filtered and grouped items as shown; the same object for the list's lifetime.</summary>
        public IDataViewCollection GetDataView() => _dataView;

        /// <summary>Records the item to show; this list has no viewport to scroll.</summary>
        public void ScrollItemIntoView(object item)
        {
            LastScrolledIntoViewItem = item;
        }

        /// <summary>
        /// Host hook: the user taps the row of <paramref name="item"/>, which selects it. The item must
        /// be shown (be in GetDataView().Items).
        /// </summary>
        public void TapItem(object item)
        {
            if (!_dataView.Items.Contains(item))
                throw new ArgumentException("The item is not shown by the list.", nameof(item));
            if (SelectionGesture == SelectionGesture.Tap)
                SelectedItem = item;
        }

        /// <summary>
        /// Host hook: the user taps the header of <paramref name="group"/>, which expands a collapsed
        /// group or collapses an expanded one, then raises GroupHeaderTapped.
        /// </summary>
        public void TapGroupHeader(IDataGroup group)
        {
            if (_dataView.GetIsExpanded(group))
                _dataView.CollapseGroup(group);
            else
                _dataView.ExpandGroup(group);
            GroupHeaderTapped?.Invoke(this, new GroupHeaderTapEventArgs(group));
        }

        /// <summary>
        /// Host hook: the user pulls the list down. When pull to refresh is enabled and not already
        /// running, IsPullToRefreshActive becomes true and every command with Id PullToRefreshRequested
        /// runs (with a null parameter). Returns whether the pull started a refresh.
        /// </summary>
        public bool RequestPullToRefresh()
        {
            if (!IsPullToRefreshEnabled || IsPullToRefreshActive)
                return false;

            IsPullToRefreshActive = true;
            foreach (var command in Commands.Where(next => next.Id == CommandId.PullToRefreshRequested).ToList())
            {
                if (command.CanExecute(null))
                    command.Execute(null);
            }
            return true;
        }

        /// <summary>
        /// Host hook: makes the row of <paramref name="item"/> from ItemTemplate (a ListViewTemplateCell
        /// gives its View), bound to the item and parented to this list; null without a template.
        /// </summary>
        public View CreateItemView(object item) => CreateTemplatedView(ItemTemplate, item);

        /// <summary>
        /// Host hook: makes the header of <paramref name="group"/> from GroupHeaderTemplate, bound to the
        /// group and parented to this list; null without a template.
        /// </summary>
        public View CreateGroupHeaderView(IDataGroup group) => CreateTemplatedView(GroupHeaderTemplate, group);

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            foreach (var descriptor in FilterDescriptors.Cast<BindableObject>().Concat(GroupDescriptors).Concat(Commands).ToList())
                SetInheritedBindingContext(descriptor, BindingContext);
        }

        private View CreateTemplatedView(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            if (template == null)
                return null;

            switch (template.CreateContent())
            {
                case ViewCell cell:
                    cell.BindingContext = item;
                    cell.Parent = this;
                    return cell.View;
                case View view:
                    view.BindingContext = item;
                    view.Parent = this;
                    return view;
                default:
                    return null;
            }
        }

        private void OnSelectedItemChanged(object oldItem, object newItem)
        {
            if (oldItem != null)
                SelectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem));
            if (newItem != null)
                SelectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItem));
        }

        /// <summary>An item that left the view (removed from the source or filtered out) is no longer selected.</summary>
        private void DropSelectionNotShown()
        {
            var selectedItem = SelectedItem;
            if (selectedItem != null && !_dataView.Items.Contains(selectedItem))
                SelectedItem = null;
        }

        private void Descriptors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (BindableObject descriptor in e.OldItems)
                {
                    descriptor.PropertyChanged -= Descriptor_PropertyChanged;
                    SetInheritedBindingContext(descriptor, null);
                }
            }
            if (e.NewItems != null)
            {
                foreach (BindableObject descriptor in e.NewItems)
                {
                    descriptor.PropertyChanged += Descriptor_PropertyChanged;
                    SetInheritedBindingContext(descriptor, BindingContext);
                }
            }
            _dataView.Rebuild();
        }

        private void Descriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == BindingContextProperty.PropertyName)
                return;
            _dataView.Rebuild();
        }

        private void Commands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (BindableObject command in e.NewItems)
                    SetInheritedBindingContext(command, BindingContext);
            }
        }
    }
}
