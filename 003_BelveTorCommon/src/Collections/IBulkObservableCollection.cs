using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// Adds CollectionChangedBulk event.
    /// </summary>
    public interface IBulkObservableCollection
    {
        /// <summary>
        /// CollectionChangedBulk is same as regular collection changed, but multiple items 
        /// may be changed by one call rather than the traditional one-on-one events.
        /// </summary>
        event NotifyCollectionChangedEventHandler CollectionChangedBulk;
    }

    /// <summary>
    /// A list whose changes are told both one item at a time (CollectionChanged) and in bulk
    /// (CollectionChangedBulk).
    /// </summary>
    public interface IBulkObservableCollection<T> : IList<T>, IBulkObservableCollection, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Copy holding transformNew of each item, at the same index, that follows this collection.
        /// When an item raises PropertyChanged, handleInputPropertyChanged gives its new output from
        /// the item and its current output; without it the current output stays.
        /// </summary>
        IBulkObservableCollection<TOutput> CreateTransform<TOutput>(Func<T, TOutput> transformNew, Func<T, TOutput, TOutput> handleInputPropertyChanged = null);
    }
}
