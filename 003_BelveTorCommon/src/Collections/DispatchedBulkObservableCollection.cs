using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// Read-only copy of a source collection that follows the source on the dispatcher of the
    /// thread that made it. The source is changed under syncLock on any thread; each change is
    /// posted to the dispatcher and applied there in order, so the copy's own events come on the
    /// dispatcher's thread.
    /// </summary>
    public class DispatchedBulkObservableCollection<T> : ReadOnlyBulkObservableCollection<T>, IDisposable
    {
        private readonly IBulkObservableCollection<T> _source;
        private readonly object _syncLock;
        private readonly Dispatcher _dispatcher;
        private readonly BulkObservableCollection<T> _items;

        public DispatchedBulkObservableCollection(IBulkObservableCollection<T> source, object syncLock)
            : this(source, syncLock, new BulkObservableCollection<T>())
        {
        }

        private DispatchedBulkObservableCollection(IBulkObservableCollection<T> source, object syncLock, BulkObservableCollection<T> items)
            : base(items)
        {
            _source = source;
            _syncLock = syncLock;
            _dispatcher = Dispatcher.CurrentDispatcher;
            _items = items;

            // Copy and subscribe under the lock, so no change of the source falls between them.
            lock (_syncLock)
            {
                _items.AddRange(_source);
                _source.CollectionChangedBulk += source_CollectionChangedBulk;
            }
        }

        /// <summary>
        /// Stops following the source.
        /// </summary>
        public void Dispose()
        {
            lock (_syncLock)
                _source.CollectionChangedBulk -= source_CollectionChangedBulk;
        }

        private void source_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The items are taken now, on the source's thread, while the change is fresh.
            var oldItems = e.OldItems == null ? null : e.OldItems.Cast<T>().ToArray();
            var newItems = e.NewItems == null ? null : e.NewItems.Cast<T>().ToArray();
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (oldItems != null)
                    _items.RemoveRange(e.OldStartingIndex, oldItems.Length);
                if (newItems != null)
                    _items.InsertRange(e.NewStartingIndex, newItems);
            }));
        }
    }
}
