using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// Read-only copy of a source collection holding, in source order, the source items that pass
    /// a filter. It follows the source's bulk events; the filter is applied to each item when it
    /// arrives, again when ReapplyFilter is called and, if asked for, whenever the item raises
    /// PropertyChanged.
    /// </summary>
    public class FilteredBulkObservableCollection<T> : ReadOnlyBulkObservableCollection<T>
    {
        private readonly IBulkObservableCollection<T> _source;
        private readonly Func<T, bool> _filter;
        private readonly bool _evalOnPropertyChanged;
        private readonly BulkObservableCollection<T> _items;

        public FilteredBulkObservableCollection(IBulkObservableCollection<T> source, Func<T, bool> filter, bool evalOnPropertyChanged)
            : this(source, filter, evalOnPropertyChanged, new BulkObservableCollection<T>())
        {
        }

        private FilteredBulkObservableCollection(IBulkObservableCollection<T> source, Func<T, bool> filter, bool evalOnPropertyChanged, BulkObservableCollection<T> items)
            : base(items)
        {
            _source = source;
            _filter = filter;
            _evalOnPropertyChanged = evalOnPropertyChanged;
            _items = items;

            Subscribe(_source);
            _items.AddRange(_source.Where(_filter));
            _source.CollectionChangedBulk += source_CollectionChangedBulk;
        }

        /// <summary>
        /// Applies the filter to every source item again, and adds or removes items to match.
        /// </summary>
        public void ReapplyFilter()
        {
            // The copy is always a subsequence of the source in source order, so one walk through
            // the source with a position into the copy finds every item to add or remove.
            var copyIndex = 0;
            foreach (var item in _source.ToArray())
            {
                var inCopy = copyIndex < _items.Count && Equals(_items[copyIndex], item);
                var pass = _filter(item);
                if (pass && !inCopy)
                    _items.Insert(copyIndex++, item);
                else if (!pass && inCopy)
                    _items.RemoveAt(copyIndex);
                else if (pass)
                    copyIndex++;
            }
        }

        private void source_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                Unsubscribe(e.OldItems);
                // A run of source items is a run in the copy too.
                var oldInCopy = e.OldItems.Cast<T>().Where(_items.Contains).ToList();
                if (oldInCopy.Count > 0)
                    _items.RemoveRange(_items.IndexOf(oldInCopy[0]), oldInCopy.Count);
            }
            if (e.NewItems != null)
            {
                Subscribe(e.NewItems);
                // The source has already changed: the copy's index is the number of copied items
                // that stand before the new ones in the source.
                var index = _source.Take(e.NewStartingIndex).Count(_items.Contains);
                _items.InsertRange(index, e.NewItems.Cast<T>().Where(_filter));
            }
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ReapplyFilter();
        }

        private void Subscribe(System.Collections.IEnumerable items)
        {
            if (!_evalOnPropertyChanged)
                return;
            foreach (var item in items.OfType<INotifyPropertyChanged>())
                item.PropertyChanged += item_PropertyChanged;
        }

        private void Unsubscribe(System.Collections.IEnumerable items)
        {
            if (!_evalOnPropertyChanged)
                return;
            foreach (var item in items.OfType<INotifyPropertyChanged>())
                item.PropertyChanged -= item_PropertyChanged;
        }
    }
}
