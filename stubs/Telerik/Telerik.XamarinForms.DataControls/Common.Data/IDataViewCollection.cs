// Stand-in for Telerik UI for Xamarin: the list view's data view, written from the app's calls
// (RadListView.GetDataView(), then GetGroups(), GetIsExpanded(group), CollapseAll(), ExpandAll()).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Telerik.XamarinForms.Common.Data
{
    /// <summary>
    /// The list view's items as shown: filtered by its filter descriptors and grouped by its group
    /// descriptors. Enumerating it gives the top-level groups or, without group descriptors, the items.
    /// CollectionChanged (Reset) is raised whenever the view is rebuilt or a group is expanded or
    /// collapsed.
    /// </summary>
    public interface IDataViewCollection : IEnumerable, INotifyCollectionChanged
    {
        /// <summary>Every group of every level, in display order (a group comes before the groups inside it).</summary>
        IEnumerable<IDataGroup> GetGroups();

        bool GetIsExpanded(IDataGroup group);

        /// <summary>Collapses every group of every level.</summary>
        void CollapseAll();

        /// <summary>Expands every group of every level.</summary>
        void ExpandAll();

        void ExpandGroup(IDataGroup group);

        void CollapseGroup(IDataGroup group);

        /// <summary>The items that pass every filter, in the order of the items source.</summary>
        IReadOnlyList<object> Items { get; }

        /// <summary>
        /// The rows a user sees: each group (an IDataGroup) followed, when it is expanded, by its inner
        /// groups and items; without group descriptors, just the items.
        /// </summary>
        IEnumerable<object> GetDisplayedRows();
    }
}
