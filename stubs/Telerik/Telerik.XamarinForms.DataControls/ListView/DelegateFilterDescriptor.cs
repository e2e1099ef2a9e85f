// Stand-in for Telerik UI for Xamarin: the delegate filter of the list view, written from the app's
// calls (Filter bound to the view model's FilterFunction; the app listens to its PropertyChanged for
// FilterProperty.PropertyName).
using System;
using Telerik.XamarinForms.Common.Data;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>Shows the items for which Filter returns true; with no Filter every item passes.</summary>
    public class DelegateFilterDescriptor : FilterDescriptorBase
    {
        public static readonly BindableProperty FilterProperty =
            BindableProperty.Create(nameof(Filter), typeof(Func<object, bool>), typeof(DelegateFilterDescriptor));

        public Func<object, bool> Filter
        {
            get => (Func<object, bool>)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        public override bool PassesFilter(object item)
        {
            var filter = Filter;
            return filter == null || filter(item);
        }
    }
}
