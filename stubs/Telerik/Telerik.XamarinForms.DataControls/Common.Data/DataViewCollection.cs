// Stand-in for Telerik UI for Xamarin: the list view's data view, written from the app's calls
// (GetDataView().GetGroups(), GetIsExpanded, CollapseAll, ExpandAll, group Level).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Telerik.XamarinForms.Common.Data
{
    /// <summary>
    /// Filters the items source with every filter descriptor and groups the result with the group
    /// descriptors, one level each. Groups are ordered by key (ascending, null first); items keep the
    /// order of the source. A group's expanded state is kept by its keys across rebuilds; new groups
    /// start expanded.
    /// </summary>
    public sealed class DataViewCollection : IDataViewCollection
    {
        private static readonly object NullKey = new object();

        private readonly IList<FilterDescriptorBase> _filterDescriptors;
        private readonly IList<GroupDescriptorBase> _groupDescriptors;
        private readonly Dictionary<string, bool> _expandedStates = new Dictionary<string, bool>();
        private List<object> _items = new List<object>();
        private List<DataGroup> _topGroups = new List<DataGroup>();
        private List<DataGroup> _allGroups = new List<DataGroup>();

        internal DataViewCollection(IList<FilterDescriptorBase> filterDescriptors, IList<GroupDescriptorBase> groupDescriptors)
        {
            _filterDescriptors = filterDescriptors;
            _groupDescriptors = groupDescriptors;
            Provider = new LocalDataSourceProvider(Rebuild);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>Raised after each rebuild, before CollectionChanged.</summary>
        internal event EventHandler Rebuilt;

        internal LocalDataSourceProvider Provider { get; }

        public IReadOnlyList<object> Items => _items;

        public IEnumerable<IDataGroup> GetGroups() => _allGroups.ToList();

        public bool GetIsExpanded(IDataGroup group)
        {
            if (group is DataGroup dataGroup)
                return !_expandedStates.TryGetValue(dataGroup.Path, out var expanded) || expanded;
            return false;
        }

        public void CollapseAll() => SetAllExpanded(false);

        public void ExpandAll() => SetAllExpanded(true);

        public void ExpandGroup(IDataGroup group) => SetExpanded(group, true);

        public void CollapseGroup(IDataGroup group) => SetExpanded(group, false);

        public IEnumerable<object> GetDisplayedRows()
        {
            if (_groupDescriptors.Count == 0)
                return _items.ToList();

            var rows = new List<object>();
            foreach (var group in _topGroups)
                AddRows(group, rows);
            return rows;
        }

        public IEnumerator GetEnumerator() =>
            (_groupDescriptors.Count == 0 ? (IEnumerable)_items.ToList() : _topGroups.ToList()).GetEnumerator();

        /// <summary>Filters and groups the source's items again.</summary>
        internal void Rebuild()
        {
            var items = Provider.GetItems()
                .Where(item => _filterDescriptors.All(filter => filter.PassesFilter(item)))
                .ToList();

            var allGroups = new List<DataGroup>();
            var topGroups = _groupDescriptors.Count == 0
                ? new List<DataGroup>()
                : BuildGroups(items, 0, null, string.Empty, allGroups);

            _items = items;
            _topGroups = topGroups;
            _allGroups = allGroups;

            Rebuilt?.Invoke(this, EventArgs.Empty);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private List<DataGroup> BuildGroups(List<object> items, int depth, DataGroup parent, string parentPath, List<DataGroup> allGroups)
        {
            var descriptor = _groupDescriptors[depth];

            // Items are gathered per key in the order of the source.
            var itemsByKey = new Dictionary<object, List<object>>();
            var keys = new List<object>();
            foreach (var item in items)
            {
                var key = descriptor.GetKey(item) ?? NullKey;
                if (!itemsByKey.TryGetValue(key, out var keyItems))
                {
                    keyItems = new List<object>();
                    itemsByKey.Add(key, keyItems);
                    keys.Add(key);
                }
                keyItems.Add(item);
            }

            var sortedKeys = keys.OrderBy(key => key == NullKey ? null : key, KeyComparer.Instance).ToList();

            var groups = new List<DataGroup>();
            foreach (var key in sortedKeys)
            {
                var groupKey = key == NullKey ? null : key;
                var path = parentPath + "/" + (depth + 1) + ":" + (groupKey?.ToString() ?? "\0");
                var group = new DataGroup(groupKey, depth + 1, parent, path);
                group.IsExpanded = !_expandedStates.TryGetValue(path, out var expanded) || expanded;
                allGroups.Add(group);

                group.Items = depth + 1 < _groupDescriptors.Count
                    ? BuildGroups(itemsByKey[key], depth + 1, group, path, allGroups).Cast<object>().ToList()
                    : itemsByKey[key];
                groups.Add(group);
            }
            return groups;
        }

        private void AddRows(DataGroup group, List<object> rows)
        {
            rows.Add(group);
            if (!group.IsExpanded)
                return;
            foreach (var child in group.Items)
            {
                if (child is DataGroup childGroup)
                    AddRows(childGroup, rows);
                else
                    rows.Add(child);
            }
        }

        private void SetExpanded(IDataGroup group, bool expanded)
        {
            if (!(group is DataGroup dataGroup))
                return;
            _expandedStates[dataGroup.Path] = expanded;
            dataGroup.IsExpanded = expanded;
            // The caller may hold a group of an earlier rebuild; the current one is updated too.
            foreach (var current in _allGroups.Where(next => next.Path == dataGroup.Path))
                current.IsExpanded = expanded;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void SetAllExpanded(bool expanded)
        {
            foreach (var group in _allGroups)
            {
                _expandedStates[group.Path] = expanded;
                group.IsExpanded = expanded;
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Orders keys ascending, null first; keys that are not comparable by their text.</summary>
        private sealed class KeyComparer : IComparer<object>
        {
            public static readonly KeyComparer Instance = new KeyComparer();

            public int Compare(object x, object y)
            {
                if (x == null)
                    return y == null ? 0 : -1;
                if (y == null)
                    return 1;
                if (x is IComparable comparable && x.GetType() == y.GetType())
                    return comparable.CompareTo(y);
                return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
            }
        }
    }
}
