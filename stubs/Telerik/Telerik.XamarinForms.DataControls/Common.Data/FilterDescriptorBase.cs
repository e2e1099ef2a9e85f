// Stand-in for Telerik UI for Xamarin: the base of the list view's filter descriptors, written from
// the app's calls (the app asks each descriptor of RadListView.FilterDescriptors PassesFilter(item)).
using Xamarin.Forms;

namespace Telerik.XamarinForms.Common.Data
{
    /// <summary>
    /// A filter of the list view's data view. It is a BindableObject so that its values can be bound;
    /// the list view gives it its own binding context and rebuilds its view when a value changes.
    /// </summary>
    public abstract class FilterDescriptorBase : BindableObject
    {
        /// <summary>True when the item is to be shown.</summary>
        public abstract bool PassesFilter(object item);
    }
}
