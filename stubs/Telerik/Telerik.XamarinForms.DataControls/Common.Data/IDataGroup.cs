// Stand-in for Telerik UI for Xamarin: a group of the list view's data view, written from the app's
// calls (the app reads IDataGroup.Level of the groups GetDataView().GetGroups() returns).
using System.Collections.Generic;

namespace Telerik.XamarinForms.Common.Data
{
    /// <summary>A group of the data view.</summary>
    public interface IDataGroup
    {
        /// <summary>The value all items of the group share for the level's group descriptor.</summary>
        object Key { get; }

        /// <summary>The group's depth: 1 for the top-level groups, 2 for the groups inside them, and so on.</summary>
        int Level { get; }

        /// <summary>The groups of the next level or, at the last level, the items; in display order.</summary>
        IReadOnlyList<object> Items { get; }

        /// <summary>The group one level up, or null for a top-level group.</summary>
        IDataGroup ParentGroup { get; }
    }
}
