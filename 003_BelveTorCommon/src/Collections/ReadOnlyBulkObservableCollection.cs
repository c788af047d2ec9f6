using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// Read-only view of a bulk observable collection. It follows the collection and passes its
    /// bulk events on with itself as sender.
    /// </summary>
    public class ReadOnlyBulkObservableCollection<T> : ReadOnlyObservableCollection<T>, IBulkObservableCollection<T>
    {
        public event NotifyCollectionChangedEventHandler CollectionChangedBulk;

        public ReadOnlyBulkObservableCollection(BulkObservableCollection<T> list)
            : base(list)
        {
            list.CollectionChangedBulk += list_CollectionChangedBulk;
        }

        /// <summary>
        /// Copy holding transformNew of each item, at the same index, that follows this collection.
        /// </summary>
        public IBulkObservableCollection<TOutput> CreateTransform<TOutput>(Func<T, TOutput> transformNew, Func<T, TOutput, TOutput> handleInputPropertyChanged = null)
        {
            return BulkObservableCollectionExtensions.CreateTransform(this, transformNew, handleInputPropertyChanged);
        }

        private void list_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            var eh = CollectionChangedBulk;
            if (eh != null) eh(this, e);
        }
    }
}
