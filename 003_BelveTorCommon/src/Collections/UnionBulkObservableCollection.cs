using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// Read-only list made of the items of every observed collection in order, kept in one flat
    /// master list.
    /// </summary>
    public class UnionBulkObservableCollection<T> : IBulkObservableCollection<T>, IDisposable
    {
        public event NotifyCollectionChangedEventHandler CollectionChangedBulk;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public static UnionBulkObservableCollection<T> CreateFrom(params IBulkObservableCollection<T>[] baseCollections)
        {
            return new UnionBulkObservableCollection<T>(baseCollections);
        }

        /// <summary>
        /// The array is copied into a fresh collection nobody else holds, so the set of sources
        /// here never changes after construction.
        /// </summary>
        public UnionBulkObservableCollection(params IBulkObservableCollection<T>[] baseCollections)
            : this(new BulkObservableCollection<IBulkObservableCollection<T>>(baseCollections))
        {
            
        }

        private readonly BulkObservableCollection<T> _masterList = new BulkObservableCollection<T>();

        /// <summary>
        /// A source listed more than once is subscribed only once, so one change event is not
        /// handled twice per subscription.
        /// </summary>
        private readonly HashSet<IBulkObservableCollection<T>> _hasEvents =
            new HashSet<IBulkObservableCollection<T>>();

        public UnionBulkObservableCollection(IBulkObservableCollection<IBulkObservableCollection<T>> observedCollections)
        {
            _masterList.CollectionChanged += masterList_CollectionChanged;
            _masterList.CollectionChangedBulk += masterList_CollectionChangedBulk;

            _observedCollections = observedCollections;
            _observedCollections.CollectionChangedBulk += observedCollections_CollectionChangedBulk;
            foreach (var observedList in _observedCollections)
            {
                // Items are appended in source order, so the master list is each source's items
                // one after another.
                _masterList.AddRange(observedList);

                if (!_hasEvents.Contains(observedList))
                {
                    observedList.CollectionChangedBulk += observedCollection_CollectionChangedBulk;
                    _hasEvents.Add(observedList);
                }

            }
        }

        private void masterList_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChangedBulk(e);
        }

        private void masterList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChanged(e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _masterList.CollectionChanged -= masterList_CollectionChanged;
                _masterList.CollectionChangedBulk -= masterList_CollectionChangedBulk;

                _observedCollections.CollectionChangedBulk -= observedCollections_CollectionChangedBulk;

                // Distinct matches the one subscription per source made through _hasEvents.
                foreach (var observedList in _observedCollections.Distinct())
                {
                    observedList.CollectionChangedBulk -= observedCollection_CollectionChangedBulk;
                }
            }
        }

        /// <summary>
        /// Called after the source has already changed, so its Count already includes the change.
        /// </summary>
        private void observedCollection_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                rebuildFromSources();
                return;
            }
            // maybe the collection that calls this event is the base collection itself, in which
            // case it may appear in multiple indexes
            var sendingCollection = (IBulkObservableCollection<T>)sender;
            // The same source may sit at several positions, and each copy of its items in the
            // master list must change.
            var indexesOfCollection = new List<int>();
            for (var iCollection = 0; iCollection < _observedCollections.Count; iCollection++)
            {
                if (_observedCollections[iCollection].Equals(sendingCollection))
                {
                    indexesOfCollection.Add(iCollection);
                }
            }
            foreach (var iCollection in indexesOfCollection)
            {
                // convert index of collection to index of items
                var collectionOffset = itemIndexOfCollection(iCollection);

                if (e.OldItems != null)
                {
                    if (e.OldStartingIndex >= 0)
                    {
                        // Example: source at position 1 after a source of 3 items, removal at
                        // source index 2, so master index 5.
                        var masterIndex = collectionOffset + e.OldStartingIndex;
                        _masterList.RemoveRange(masterIndex, e.OldItems.Count);
                    }
                    else
                    {
                        // actual number of items to peek (can only be this, else sequence fails)
                        var peekCount = sendingCollection.Count + e.OldItems.Count - (e.NewItems == null ? 0 : e.NewItems.Count);
                        foreach (T oldItem in e.OldItems.Cast<T>())
                        {
                            // index of this individual item to delete (starting from the collection offset within master list)
                            var itemIndex = _masterList.Skip(collectionOffset).Take(peekCount).ToList().IndexOf(oldItem);
                            // as offset into master list
                            var masterIndex = collectionOffset + itemIndex;

                            // IndexOf gives -1 when the item is missing, which leaves masterIndex one
                            // before the slice. This check throws rather than remove the wrong
                            // item.
                            if (!_masterList[masterIndex].Equals(oldItem))
                            {
                                throw new Exception("master collection out of sync.");
                            }
                            _masterList.RemoveRange(masterIndex, 1);
                        }
                    }
                }
                if (e.NewItems != null)
                {
                    var newStartingIndex = e.NewStartingIndex >= 0
                        ? e.NewStartingIndex
                        : sendingCollection.Count - e.NewItems.Count; // occurs when calling AddRange
                    var newIndex = collectionOffset + newStartingIndex;
                    _masterList.InsertRange(newIndex, e.NewItems.Cast<T>());
                }
            }
        }

        private void observedCollections_CollectionChangedBulk(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // Null items should only occur for Reset.
            // OldStartingIndex and NewStartingIndex will be -1 for Reset.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                rebuildFromSources();
                return;
            }

            if (e.OldItems != null)
            {
                // Removal of sources needs a position to find their slice of the master list.
                if (e.OldStartingIndex < 0)
                {
                    throw new Exception("OldStartingIndex must be >= 0");
                }

                // Offset is taken after the list of sources has changed. Sources before the
                // removed ones are unmoved, so the offset still holds, except when sources move
                // earlier, whose items are then taken out of the count again.
                var collectionOffset = e.Action == NotifyCollectionChangedAction.Move && e.NewStartingIndex < e.OldStartingIndex
                    ? itemIndexOfCollection(e.OldStartingIndex + e.OldItems.Count) - e.OldItems.Cast<IBulkObservableCollection<T>>().Sum(c => c.Count)
                    : itemIndexOfCollection(e.OldStartingIndex);

                var removalList = new List<T>();

                // remove each item in collection from master list
                foreach (var oldCollection in e.OldItems.Cast<IBulkObservableCollection<T>>())
                {
                    // Only unsubscribe when no other position still lists this source.
                    if (!_observedCollections.Contains(oldCollection))
                    {
                        _hasEvents.Remove(oldCollection);
                        oldCollection.CollectionChangedBulk -= observedCollection_CollectionChangedBulk;
                    }

                    // the masterlist gives old items after event is raised, so we must first know what those items are (before we raise the event)
                    removalList.AddRange(oldCollection);
                }
                // paranoid sequence check
                if (!_masterList.Skip(collectionOffset).Take(removalList.Count).ToList().SequenceEqual(removalList))
                {
                    throw new Exception("sequence incorrect");
                }
                _masterList.RemoveRange(collectionOffset, removalList.Count);
            }
            if (e.NewItems != null)
            {
                // With no index given, the new sources are taken to be at the end of the list of
                // sources.
                var iCollection = e.NewStartingIndex >= 0 ? e.NewStartingIndex : _observedCollections.Count - e.NewItems.Count;
                var iItem = itemIndexOfCollection(iCollection);

                var additionsList = new List<T>();

                foreach (var newCollection in e.NewItems.Cast<IBulkObservableCollection<T>>())
                {
                    if (!_hasEvents.Contains(newCollection))
                    {
                        _hasEvents.Add(newCollection);
                        newCollection.CollectionChangedBulk += observedCollection_CollectionChangedBulk;
                    }

                    additionsList.AddRange(newCollection);
                }
                _masterList.InsertRange(iItem, additionsList);
            }
        }

        /// <summary>
        /// Collections are observed master is a list of lists, indicating which collections we are observing to form our union.
        /// </summary>
        private readonly IBulkObservableCollection<IBulkObservableCollection<T>> _observedCollections;

        private void rebuildFromSources()
        {
            foreach (var stale in _hasEvents.Where(c => !_observedCollections.Contains(c)).ToList())
            {
                stale.CollectionChangedBulk -= observedCollection_CollectionChangedBulk;
                _hasEvents.Remove(stale);
            }
            _masterList.RemoveRange(0, _masterList.Count);
            foreach (var observedList in _observedCollections)
            {
                _masterList.AddRange(observedList);
                if (_hasEvents.Add(observedList))
                {
                    observedList.CollectionChangedBulk += observedCollection_CollectionChangedBulk;
                }
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            var eh = CollectionChanged;
            if (eh != null) eh(this, args);
        }

        private void OnCollectionChangedBulk(NotifyCollectionChangedEventArgs args)
        {
            var eh = CollectionChangedBulk;
            if (eh != null) eh(this, args);
        }

        /// <summary>
        /// Convert item index from the master list by finding another index into a list of bulk observable collections.
        /// The resulting index is into the Master List and can be used to add or remove items.
        /// The incoming index is must exist in the _observedCollections list.
        /// </summary>
        private int itemIndexOfCollection(int iCollection)
        {
            // iCollection equal to Count is allowed and gives the total item count, used for
            // inserting at the end.
            if (iCollection > _observedCollections.Count) throw new ArgumentOutOfRangeException();
            var master = 0;
            for (var i = 0; i < iCollection; i++)
            {
                // Example: sources with 2, 0 and 3 items give offset 5 for index 3 and offset 2
                // for index 2.
                master += _observedCollections[i].Count;
            }
            return master;
        }

        /// <summary>
        /// Copy holding transformNew of each item, at the same index, that follows this collection.
        /// </summary>
        public IBulkObservableCollection<TOutput> CreateTransform<TOutput>(Func<T, TOutput> transformNew, Func<T, TOutput, TOutput> handleInputPropertyChanged = null)
        {
            return BulkObservableCollectionExtensions.CreateTransform(this, transformNew, handleInputPropertyChanged);
        }

        public bool Contains(T item)
        {
            return _masterList.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _masterList.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _masterList.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public T this[int index]
        {
            get { return _masterList[index]; }
        }

        public int IndexOf(T item)
        {
            return _masterList.IndexOf(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (var item in _masterList)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in _masterList)
            {
                yield return item;
            }
        }

        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException();
        }

        void ICollection<T>.Add(T item)
        {
            throw new NotSupportedException();
        }

        void ICollection<T>.Clear()
        {
            throw new NotSupportedException();
        }

        void IList<T>.Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        void IList<T>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        T IList<T>.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }
    }
}
