using System.Collections.Specialized;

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
}
