// Stand-in for Telerik UI for Xamarin: the group object of the list view's data view, written from the
// app's calls (group header templates bind to the group itself, to Level and to IsExpanded).
using System.Collections.Generic;
using Telerik.XamarinForms.Common;

namespace Telerik.XamarinForms.Common.Data
{
    /// <summary>
    /// A group of the data view; it is also the binding context of the group's header, so it notifies
    /// IsExpanded and shows its key as text.
    /// </summary>
    public sealed class DataGroup : NotifyPropertyChangedBase, IDataGroup
    {
        private bool _isExpanded;

        internal DataGroup(object key, int level, DataGroup parentGroup, string path)
        {
            Key = key;
            Level = level;
            ParentGroup = parentGroup;
            Path = path;
        }

        public object Key { get; }

        public int Level { get; }

        public IReadOnlyList<object> Items { get; internal set; } = new object[0];

        public IDataGroup ParentGroup { get; }

        /// <summary>Whether the group's items are shown.</summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            internal set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Identifies the group across rebuilds of the view: the keys from the top level down.</summary>
        internal string Path { get; }

        public override string ToString() => Key?.ToString() ?? string.Empty;
    }
}
