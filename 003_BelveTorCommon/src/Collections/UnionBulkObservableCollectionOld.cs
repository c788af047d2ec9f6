/*
 * Presents several observed lists as one read-only list by keeping one internal copy per observed
 * list, at the same index, and reading every item through those copies. The constructor copies
 * each observed list through AddObservedList, which inserts an empty copy while
 * _masterListChangeOk is set and only then fills it, so internalLists_CollectionChangedBulk can
 * demand that the set of copies changes one empty list at a time. When an observed list raises its
 * bulk event, each copy at its indexes is emptied and refilled in full. Replacing one entry of the
 * outer list refills the copy at that index and raises one bulk Replace plus a Reset. Count,
 * indexing and searching walk the copies in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// Because this is live, I do NOT recommend calling a function that changes the count (like AddRange)
    /// that changes the count on the original source collection ONLY if you also passed your union collection in to be observed.
    /// Example:
    /// baseCollection = new BulkObservableCollection<Iffy>();
    /// unionCollection = new UnionBulkObservableCollection<Iffy>(from baseCollection); // pass baseCollection details in to construct
    /// baseCollection.AddRange(new List<Iffy>{ new Iffy(), new Iffy() });  // this is BAD because your unionCollection will combine both
    /// BUT unionCollection was already live subscribed to its baseCollection, so they already contain the same items.
    /// Do this instead:
    /// baseCollection.AddRange(new List<Iffy>{ new Iffy(), new Iffy() });
    /// unionCollection = new UnionBulkObservableCollection<Iffy>(from baseCollection); // pass baseCollection details in to construct
    /// NOTE: If you do reset baseCollection (by using __ = new BulkObservableCollection if it already has items) then you must first remove
    /// your original base collection from the unionCollection and then re-observe it with your new set of items.
    /// </summary>
    public partial class UnionBulkObservableCollectionOld<T> : IBulkObservableCollection<T>
    {
        #region Events

        public event NotifyCollectionChangedEventHandler CollectionChangedBulk;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        public UnionBulkObservableCollectionOld(IBulkObservableCollection<IBulkObservableCollection<T>> observedCollections)
        {
            // Holds one copy per observed list; the handler hooked next throws on any change to it
            // made while the flag is not set.
            _internalLists = new BulkObservableCollection<BulkObservableCollection<T>>();
            _internalLists.CollectionChangedBulk += internalLists_CollectionChangedBulk;

            _observedCollections = observedCollections;
            foreach (var observedList in _observedCollections)
            {
                // Appending at _internalLists.Count puts each copy at the same index as its
                // observed list.
                AddObservedList(_internalLists.Count, observedList);
            }
            // The outer list is watched only once every current observed list already has its
            // copy.
            _observedCollections.CollectionChangedBulk += observedCollections_CollectionChangedBulk;
        }

        /// <summary>
        /// Insert empty internal list and ingest the observed list's items in an efficient manner
        /// </summary>
        private void AddObservedList(int index, IBulkObservableCollection<T> observedList)
        {
            var internalList = new BulkObservableCollection<T>();
            // The flag is true just for this Insert, the only moment
            // internalLists_CollectionChangedBulk accepts a change; the copy must still be empty
            // here because that handler refuses a list that holds items.
            _masterListChangeOk = true;
            _internalLists.Insert(index, internalList);
            _masterListChangeOk = false;
            // Filled only after the insert, since a copy may not enter _internalLists with items
            // in it.
            internalList.AddRange(observedList);
            // An observed list that appears at several indexes gets one subscription per
            // appearance, and each call refreshes every copy at those indexes.
            observedList.CollectionChangedBulk += observedList_CollectionChangedBulk;
        }

        private void observedList_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Bounded by both counts, so an outer list holding more entries than there are copies
            // cannot index past the last copy.
            for (var i = 0; i < _observedCollections.Count && i < _internalLists.Count; i++)
            {
                // Reference equality finds every index where the sender appears, even when its
                // type overrides Equals.
                if (!ReferenceEquals(_observedCollections[i], sender)) continue;
                var internalList = _internalLists[i];
                // ToList takes a snapshot so RemoveRange does not read from the list it is
                // emptying; the copy is rebuilt whole, whatever action or indexes the event
                // carries.
                internalList.RemoveRange(internalList.ToList());
                internalList.AddRange(_observedCollections[i]);
            }
        }

        /// <summary>
        /// Remove empty internal list in an efficient manner
        /// </summary>
        private void RemovedObservedList(int index, IBulkObservableCollection<T> observedList)
        {
            // The copy must match the observed list item for item before anything is taken out,
            // else the exception is thrown with nothing changed.
            var observedListCopy = _internalLists[index];
            if (!observedListCopy.SequenceEqual(observedList))
            {
                throw new Exception("internal list out of sequence with observed list");
            }
            observedList.CollectionChangedBulk -= observedList_CollectionChangedBulk;

            // Emptying must come before the removal because internalLists_CollectionChangedBulk
            // throws on a non-empty list; Remove then finds the copy by equality, not by index.
            observedListCopy.RemoveRange(observedList);
            _masterListChangeOk = true;
            _internalLists.Remove(observedListCopy);
            _masterListChangeOk = false;
        }

        #endregion

        #region Private Handlers

        private void internalLists_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to _internalLists outside the flagged Insert or Remove ends here with an
            // exception.
            if (!_masterListChangeOk)
            {
                throw new Exception("changes to masterlist should only be handled by AddObservedList or RemoveObservedList");
            }
            // Only single Add or Remove reports pass: a copy enters empty and gets its handlers,
            // or leaves empty and loses them, so its items are only ever reported through those
            // handlers.
            if (e.Action != NotifyCollectionChangedAction.Add && e.Action != NotifyCollectionChangedAction.Remove)
            {
                throw new Exception("masterlist should only be added to or removed, one at a time.");
            }
            if (e.NewItems != null)
            {
                if (e.NewItems.Count != 1)
                {
                    throw new Exception("masterlist should only be added to or removed, one at a time.");
                }
                foreach (BulkObservableCollection<T> newCollection in e.NewItems)
                {
                    if (newCollection.Count > 0)
                    {
                        throw new Exception("Only empty collections should be added or removed from the masterlist");
                    }
                    newCollection.CollectionChanged += internalList_CollectionChanged;
                    newCollection.CollectionChangedBulk += internalList_CollectionChangedBulk;
                }
            }
            if (e.OldItems != null)
            {
                if (e.OldItems.Count != 1)
                {
                    throw new Exception("masterlist should only be added to or removed, one at a time.");
                }
                foreach (BulkObservableCollection<T> oldCollection in e.OldItems)
                {
                    if (oldCollection.Count > 0)
                    {
                        throw new Exception("Only empty collections should be added or removed from the masterlist");
                    }
                    oldCollection.CollectionChanged -= internalList_CollectionChanged;
                    oldCollection.CollectionChangedBulk -= internalList_CollectionChangedBulk;
                }
            }
        }

        private readonly BulkObservableCollection<BulkObservableCollection<T>> _internalLists;

        private void observedCollections_CollectionChangedBulk(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // Only Replace changes the copies; the other listed actions and any unlisted action
            // leave them as they are.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Replace:

                    // Exactly one observed list may be swapped per event, for example entry 2 of
                    // the outer list replaced by another list.
                    if (e.OldItems.Count != 1 || e.NewItems.Count != 1)
                    {
                        throw new NotSupportedException("can only support replacing 1 item at a time.");
                    }
                    // Throws ArgumentOutOfRangeException unless NewStartingIndex is below the
                    // number of copies.
                    var masterIndex = itemIndexOfCollection(e.NewStartingIndex);
                    var newItems = (IBulkObservableCollection<T>)e.NewItems[0];
                    var oldItems = (IBulkObservableCollection<T>)e.OldItems[0];
                    // The copy already at that index is reused rather than swapped, so
                    // internalLists_CollectionChangedBulk is not involved.
                    var internalList = _internalLists[e.NewStartingIndex];
                    oldItems.CollectionChangedBulk -= observedList_CollectionChangedBulk;
                    // Detached while the copy is emptied and refilled, so
                    // internalList_CollectionChanged and internalList_CollectionChangedBulk do not
                    // run for those steps; the two events raised below report the swap instead.
                    internalList.CollectionChanged -= internalList_CollectionChanged;
                    internalList.CollectionChangedBulk -= internalList_CollectionChangedBulk;
                    internalList.RemoveRange(internalList.ToList());
                    internalList.AddRange(newItems);
                    internalList.CollectionChanged += internalList_CollectionChanged;
                    internalList.CollectionChangedBulk += internalList_CollectionChangedBulk;
                    newItems.CollectionChangedBulk += observedList_CollectionChangedBulk;

                    // Bulk listeners get the old and new item lists, while CollectionChanged
                    // listeners get only Reset and must re-read the whole list.
                    OnCollectionChangedBulk(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItems.ToList(), oldItems.ToList()));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    break;
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    return;
            }
        }

        #endregion

        #region Raise Events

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

        #endregion

        #region Private Members

        /// <summary>
        /// Collections are observed master is a list of lists, indicating which collections we are observing to form our union.
        /// </summary>
        private readonly IBulkObservableCollection<IBulkObservableCollection<T>> _observedCollections;

        /// <summary>
        /// When enabled, this bit indicates that it is ok to change the internal lists
        /// </summary>
        private bool _masterListChangeOk;

        /// <summary>
        /// Convert a list of "item indexes into a list of bulk observable collections" into a list of indexes into the Master List
        /// </summary>
        private int itemIndexOfCollection(int iCollection)
        {
            // iCollection must be below the number of copies; the result sums the counts of the
            // copies before it, e.g. copies of 2, 3 and 1 items give 5 for iCollection 2.
            if (iCollection >= _internalLists.Count) throw new ArgumentOutOfRangeException();
            var master = 0;
            for (var i = 0; i < iCollection; i++)
            {
                master += _internalLists[i].Count;
            }
            return master;
        }

        #endregion

        #region IList<T> Interface

        public bool Contains(T item)
        {
            // Copies are searched in order until one holds the item.
            return _internalLists.Any(c => c.Contains(item));
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Builds a fresh array by enumerating every copy in order, then copies that array.
            this.ToArray().CopyTo(array, arrayIndex);
        }

        public int Count
        {
            // Recomputed on every read by summing each copy's count.
            get { return _internalLists.Sum(c => c.Count); }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public T this[int index]
        {
            get
            {
                // Checked first so the walk below cannot run past the last copy.
                if (index >= Count) throw new ArgumentOutOfRangeException();

                int c = 0;
                // Whole copies are subtracted until the index falls inside one, and empty copies
                // are passed over; with copies of 2 and 3 items, index 3 becomes 1 in the second
                // copy.
                while (index >= _internalLists[c].Count)
                {
                    index -= _internalLists[c].Count;
                    ++c;
                }
                return _internalLists[c][index];
            }
        }

        public int IndexOf(T item)
        {
            var master = 0;
            foreach (var internalList in _internalLists)
            {
                var inner = internalList.IndexOf(item);
                // Returns the first match in union order: an item at 1 in the second copy, after a
                // 2-item first copy, gives 3.
                if (inner >= 0) return inner + master;
                master += internalList.Count;
            }
            return -1;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Lazy: items are read from the copies only as the caller steps through them.
            foreach (var collection in _internalLists)
            {
                foreach (var item in collection)
                {
                    yield return item;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var collection in _internalLists)
            {
                foreach (var item in collection)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Items come only from the observed lists, so every direct edit is refused.
        /// </summary>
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
            // Reading by index works, but writing is refused like every other edit.
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion


    }
}
