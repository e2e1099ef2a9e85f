// Stand-in for Telerik UI for Xamarin: the provider that watches the list view's items source, written
// from the app's calls. The app recognises a selection change raised while the view re-applies its
// filter after an item's property changed by the frame
// "Telerik.XamarinForms.Common.Data.LocalDataSourceProvider.DataView_ItemPropertyChanged" in the stack
// trace, so that handler keeps this name and rebuilds the view synchronously.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Telerik.XamarinForms.Common.Data
{
    /// <summary>
    /// Holds the items source, follows its collection changes and the property changes of its items,
    /// and has the data view rebuilt after each.
    /// </summary>
    internal sealed class LocalDataSourceProvider
    {
        private readonly Action _rebuild;
        private IEnumerable _source;
        private readonly HashSet<INotifyPropertyChanged> _watchedItems =
            new HashSet<INotifyPropertyChanged>(ReferenceEqualityComparer.Instance);

        public LocalDataSourceProvider(Action rebuild)
        {
            _rebuild = rebuild;
        }

        public IEnumerable Source
        {
            get => _source;
            set
            {
                if (ReferenceEquals(_source, value))
                    return;
                if (_source is INotifyCollectionChanged oldCollection)
                    oldCollection.CollectionChanged -= Source_CollectionChanged;
                _source = value;
                if (_source is INotifyCollectionChanged newCollection)
                    newCollection.CollectionChanged += Source_CollectionChanged;
                WatchItems();
                _rebuild();
            }
        }

        /// <summary>A copy of the source's items, in order.</summary>
        public List<object> GetItems() => _source == null ? new List<object>() : _source.Cast<object>().ToList();

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            WatchItems();
            _rebuild();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DataView_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A changed property may move the item to another group or out of the filter.
            _rebuild();
        }

        private void WatchItems()
        {
            foreach (var item in _watchedItems)
                item.PropertyChanged -= DataView_ItemPropertyChanged;
            _watchedItems.Clear();

            if (_source == null)
                return;
            foreach (var item in _source.OfType<INotifyPropertyChanged>())
            {
                if (_watchedItems.Add(item))
                    item.PropertyChanged += DataView_ItemPropertyChanged;
            }
        }
    }
}
