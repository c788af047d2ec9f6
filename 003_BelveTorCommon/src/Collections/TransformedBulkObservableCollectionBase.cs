using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// Transforms a bulk observable collection's elements to something different
    /// </summary>
    /// <typeparam name="TInput">Original element type</typeparam>
    /// <typeparam name="TOutput">Transformed element type</typeparam>
    public abstract class TransformedBulkObservableCollectionBase<TInput, TOutput>
        : IBulkObservableCollection, IBulkObservableCollection<TOutput>, IDisposable
    {
        public event NotifyCollectionChangedEventHandler CollectionChangedBulk;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private IBulkObservableCollection<TInput> _inputCollection;

        private readonly BulkObservableCollection<TOutput> _outputCollection
            = new BulkObservableCollection<TOutput>();

        public TransformedBulkObservableCollectionBase()
            : base()
        {
            _outputCollection.CollectionChangedBulk += outputCollection_CollectionChangedBulk;
            _outputCollection.CollectionChanged += outputCollection_CollectionChanged;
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
                InputCollection = null;
            }
        }

        public IBulkObservableCollection<TInput> InputCollection
        {
            get { return _inputCollection; }
            protected set
            {
                // Reference comparison, so re-assigning the same collection does nothing and
                // avoids clearing and reloading every item.
                if ((object)_inputCollection == (object)value) return;

                // The old source is fully detached before the new one is attached, so no handler
                // from it can fire into the new output.
                if (_inputCollection != null)
                {
                    foreach (var i in _inputCollection)
                    {
                        var inputAsNotifyPropChanged = i as INotifyPropertyChanged;
                        if (inputAsNotifyPropChanged != null)
                            inputAsNotifyPropChanged.PropertyChanged -= ObservedItem_PropertyChanged;
                    }
                    // Clearing the output raises a bulk event with the removed items, so outputs
                    // that are IDisposable get disposed here.
                    _outputCollection.Clear();
                    _inputCollection.CollectionChangedBulk -= inputCollection_CollectionChangedBulk;
                }

                _inputCollection = value;

                // A null value leaves the output empty and unsubscribed, which is how Dispose
                // detaches.
                if (_inputCollection != null)
                {
                    // Notify of prop changes
                    foreach (var inputAsNotifyPropChanged in _inputCollection.OfType<INotifyPropertyChanged>())
                    {
                        inputAsNotifyPropChanged.PropertyChanged += ObservedItem_PropertyChanged;
                    }
                    // Load the transformed items into output collection
                    _outputCollection
                        .AddRange(_inputCollection.Select(input => TransformNew(input)));

                    // Subscribed last, after the output already mirrors the source, so a later
                    // change applies to matching indexes.
                    _inputCollection.CollectionChangedBulk += inputCollection_CollectionChangedBulk;
                }
            }
        }

        [DebuggerStepThrough]
        private void inputCollection_CollectionChangedBulk(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // Removals are applied before insertions, so a replace event with both old and new
            // items is handled at its indexes.
            if (e.OldItems != null)
            {
                // Notify of prop changes
                foreach (var inputAsNotifyPropChanged in e.OldItems.OfType<INotifyPropertyChanged>())
                {
                    inputAsNotifyPropChanged.PropertyChanged -= ObservedItem_PropertyChanged;
                }
                // The output mirrors the source index for index, so the old starting index must be
                // valid (not -1) for this removal.
                _outputCollection.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
            }
            if (e.NewItems != null)
            {
                // Notify of prop changes
                foreach (var inputAsNotifyPropChanged in e.NewItems.OfType<INotifyPropertyChanged>())
                {
                    inputAsNotifyPropChanged.PropertyChanged += ObservedItem_PropertyChanged;
                }
                // Each new item gets a fresh transformed output, and its own property change
                // subscription made just above.
                var transformedNewItems = e.NewItems.Cast<TInput>().Select(item => TransformNew(item))
                    .ToArray();
                _outputCollection.InsertRange(e.NewStartingIndex, transformedNewItems);
            }
        }

        [DebuggerStepThrough]
        private void ObservedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The scan does not stop at the first match, so an item held at several indexes
            // updates every matching output slot.
            for (var i = 0; i < _inputCollection.Count; i++)
            {
                var itemInput = _inputCollection[i];
                if (sender.Equals(itemInput))
                {
                    TOutput itemExisting = _outputCollection[i];
                    var itemNew = HandleInputPropertyChanged(itemInput, itemExisting);
                    // A null result always counts as changed. An equal result is left in place,
                    // and no event is raised for it.
                    if (itemNew == null || !itemNew.Equals(itemExisting))
                    {
                        // this should cause subscribers to re-read the element in place.
                        _outputCollection.RemoveAt(i);
                        _outputCollection.Insert(i, itemNew);
                    }
                }
            }
        }

        [DebuggerStepThrough]
        private void outputCollection_CollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            var eh = CollectionChanged;
            if (eh != null) eh(this, e);
        }

        [DebuggerStepThrough]
        private void outputCollection_CollectionChangedBulk(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // Bulk subscribers hear first, then Count and indexer notifications, and only after
            // that are removed outputs disposed.
            var eh = CollectionChangedBulk;
            if (eh != null) eh(this, e);

            var prop = PropertyChanged;
            if (prop != null)
            {
                prop(this, new PropertyChangedEventArgs("Count"));
                // "This[]" is the name given for the indexer change. A binding listening for
                // another indexer name may not refresh.
                prop(this, new PropertyChangedEventArgs("This[]"));
            }

            if (e.OldItems != null)
            {
                // Ensure to cleanup removed view models
                foreach (var disposable in e.OldItems.OfType<IDisposable>())
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// This should return te transformed output object given an input item.  This should be a new
        /// reference else normal notification will not occur (not bulk).
        /// </summary>
        protected abstract TOutput TransformNew(TInput item);

        /// <summary>
        /// Before you implement this, consider that it is more likely that you are updating the
        /// TInput within this application and simply need subscribed to its PropChanged event along
        /// with any code that was previously within this function.
        /// You will likely only implement this if TInput is a child of an imutable class in which
        /// case you will likely compare the properties of a TInput against the properties of an
        /// unchanged child and if everything matches, return TOutput unchanged and the resulting
        /// behaviour will be as if this function were not implemented.
        /// This function should NEVER be called when the ObservedBase (this) is constructed over a
        /// non-notify property changed item.
        /// Alternatively, your implementing class may choose to rely on the item instance sharing
        /// such that itemExisting's properties have been updated, in-place.  In this case you can
        /// simply return itemExisting unchanged.  The risk with this approach is that anyone
        /// subscribing to your collection will take such an approach may not be aware of it thus
        /// not know that they need to be subscribed to each child's PropertyChanged event within
        /// itemExisting.
        /// </summary>
        protected abstract TOutput HandleInputPropertyChanged(TInput itemInput, TOutput itemExisting);

        /// <summary>
        /// Copy holding transformNew of each item, at the same index, that follows this collection.
        /// </summary>
        public IBulkObservableCollection<T> CreateTransform<T>(Func<TOutput, T> transformNew, Func<TOutput, T, T> handleInputPropertyChanged = null)
        {
            return BulkObservableCollectionExtensions.CreateTransform(this, transformNew, handleInputPropertyChanged);
        }

        public bool Contains(TOutput item)
        {
            return _outputCollection.Contains(item);
        }

        public void CopyTo(TOutput[] array, int arrayIndex)
        {
            _outputCollection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _outputCollection.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public System.Collections.Generic.IEnumerator<TOutput> GetEnumerator()
        {
            return _outputCollection.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _outputCollection.GetEnumerator();
        }

        public int IndexOf(TOutput item)
        {
            return _outputCollection.IndexOf(item);
        }

        public TOutput this[int index]
        {
            get { return _outputCollection[index]; }
        }

        bool System.Collections.Generic.ICollection<TOutput>.Remove(TOutput item)
        {
            throw new NotSupportedException();
        }

        void System.Collections.Generic.ICollection<TOutput>.Add(TOutput item)
        {
            throw new NotSupportedException();
        }

        void System.Collections.Generic.ICollection<TOutput>.Clear()
        {
            throw new NotSupportedException();
        }

        void System.Collections.Generic.IList<TOutput>.Insert(int index, TOutput item)
        {
            throw new NotSupportedException();
        }

        void System.Collections.Generic.IList<TOutput>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        TOutput System.Collections.Generic.IList<TOutput>.this[int index]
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
