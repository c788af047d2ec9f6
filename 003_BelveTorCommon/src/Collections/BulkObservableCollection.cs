using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// Observable collection that also tells each change in one CollectionChangedBulk event, with the
    /// real index of the changed items. CollectionChanged still tells one item per event.
    /// </summary>
    public class BulkObservableCollection<T> : ObservableCollection<T>, IBulkObservableCollection<T>
    {
        public event NotifyCollectionChangedEventHandler CollectionChangedBulk;

        /// <summary>
        /// Read-only view handed out by AsReadOnly, made once so that every caller gets the same one.
        /// </summary>
        private ReadOnlyBulkObservableCollection<T> _readOnly;

        public BulkObservableCollection()
        {
        }

        public BulkObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Appends the items, then raises one bulk Add event for all of them.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            InsertRange(Count, items);
        }

        /// <summary>
        /// Inserts the items at index in their order, then raises one bulk Add event for all of them.
        /// </summary>
        public void InsertRange(int index, IEnumerable<T> items)
        {
            var newItems = items.ToList();
            if (newItems.Count == 0)
                return;

            for (var i = 0; i < newItems.Count; i++)
                base.InsertItem(index + i, newItems[i]);

            OnCollectionChangedBulk(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems, index));
        }

        /// <summary>
        /// Removes count items from index, then raises one bulk Remove event for all of them.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            if (count <= 0)
                return;
            if (index < 0 || Count - index < count)
                throw new ArgumentOutOfRangeException(nameof(count));

            var oldItems = this.Skip(index).Take(count).ToList();
            for (var i = 0; i < count; i++)
                base.RemoveItem(index);

            OnCollectionChangedBulk(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems, index));
        }

        /// <summary>
        /// Removes the given items. Items that sit next to each other go in one bulk Remove event;
        /// items not in the collection are passed over.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            var indexes = items.Select(IndexOf).Where(i => i >= 0).Distinct().OrderByDescending(i => i).ToList();
            // From the end backwards, so the indexes of the runs still to remove stay valid.
            var n = 0;
            while (n < indexes.Count)
            {
                var count = 1;
                while (n + count < indexes.Count && indexes[n + count] == indexes[n] - count)
                    count++;
                RemoveRange(indexes[n + count - 1], count);
                n += count;
            }
        }

        /// <summary>
        /// Read-only view of this collection that follows it.
        /// </summary>
        public ReadOnlyBulkObservableCollection<T> AsReadOnly()
        {
            if (_readOnly == null)
                _readOnly = new ReadOnlyBulkObservableCollection<T>(this);
            return _readOnly;
        }

        /// <summary>
        /// Copy holding transformNew of each item, at the same index, that follows this collection.
        /// </summary>
        public IBulkObservableCollection<TOutput> CreateTransform<TOutput>(Func<T, TOutput> transformNew, Func<T, TOutput, TOutput> handleInputPropertyChanged = null)
        {
            return BulkObservableCollectionExtensions.CreateTransform(this, transformNew, handleInputPropertyChanged);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnCollectionChangedBulk(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            OnCollectionChangedBulk(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, T item)
        {
            var oldItem = this[index];
            base.SetItem(index, item);
            OnCollectionChangedBulk(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            var item = this[oldIndex];
            base.MoveItem(oldIndex, newIndex);
            OnCollectionChangedBulk(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
        }

        /// <summary>
        /// CollectionChanged tells a Reset; the bulk event tells the removal of all old items from
        /// index 0.
        /// </summary>
        protected override void ClearItems()
        {
            var oldItems = this.ToList();
            base.ClearItems();
            if (oldItems.Count > 0)
                OnCollectionChangedBulk(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems, 0));
        }

        private void OnCollectionChangedBulk(NotifyCollectionChangedEventArgs e)
        {
            var eh = CollectionChangedBulk;
            if (eh != null) eh(this, e);
        }
    }
}
