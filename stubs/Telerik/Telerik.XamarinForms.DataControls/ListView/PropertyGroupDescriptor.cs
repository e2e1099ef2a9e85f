// Stand-in for Telerik UI for Xamarin: grouping by a property of the items, written from the app's
// calls (PropertyGroupDescriptor { PropertyName = "CharacterGroup" } and the two project levels).
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Telerik.XamarinForms.Common.Data;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>Groups the items by the value of their public property named PropertyName.</summary>
    public class PropertyGroupDescriptor : GroupDescriptorBase
    {
        private static readonly ConcurrentDictionary<(Type, string), PropertyInfo> Properties =
            new ConcurrentDictionary<(Type, string), PropertyInfo>();

        public static readonly BindableProperty PropertyNameProperty =
            BindableProperty.Create(nameof(PropertyName), typeof(string), typeof(PropertyGroupDescriptor));

        public string PropertyName
        {
            get => (string)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        /// <summary>The property's value, or null when the item has no such property.</summary>
        internal override object GetKey(object item)
        {
            var propertyName = PropertyName;
            if (item == null || string.IsNullOrEmpty(propertyName))
                return null;
            var property = Properties.GetOrAdd((item.GetType(), propertyName),
                key => key.Item1.GetRuntimeProperty(key.Item2));
            return property?.GetValue(item);
        }
    }
}
