// Stand-in for Telerik UI for Xamarin: the base of the list view's group descriptors, written from the
// app's calls (the app adds PropertyGroupDescriptors to RadListView.GroupDescriptors).
using Xamarin.Forms;

namespace Telerik.XamarinForms.Common.Data
{
    /// <summary>
    /// One grouping level of the list view's data view: the first descriptor makes the top-level
    /// groups, each further one splits the groups of the level above.
    /// </summary>
    public abstract class GroupDescriptorBase : BindableObject
    {
        /// <summary>The key of the group the item belongs to at this level.</summary>
        internal abstract object GetKey(object item);
    }
}
