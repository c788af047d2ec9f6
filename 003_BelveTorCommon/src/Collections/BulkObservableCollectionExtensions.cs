using System;

namespace BelveTor.Common.Collections
{
    /// <summary>
    /// Makes copies of a bulk observable collection that follow it: transformed, filtered and
    /// dispatched.
    /// </summary>
    public static class BulkObservableCollectionExtensions
    {
        /// <summary>
        /// Copy holding transformNew of each source item, at the same index. When an item raises
        /// PropertyChanged, handlePropertyChanged gives its new output from the item and its current
        /// output; without it the current output stays. Used by the collections' CreateTransform.
        /// </summary>
        internal static IBulkObservableCollection<TOutput> CreateTransform<TInput, TOutput>(IBulkObservableCollection<TInput> source,
            Func<TInput, TOutput> transformNew, Func<TInput, TOutput, TOutput> handlePropertyChanged)
        {
            return new TransformedBulkObservableCollection<TInput, TOutput>(source, transformNew, handlePropertyChanged);
        }

        /// <summary>
        /// Filtered copy whose filter is applied to an item when it arrives, on ReapplyFilter, and
        /// whenever the item raises PropertyChanged.
        /// </summary>
        public static FilteredBulkObservableCollection<T> CreateFilteredCopyOnPropertyChanged<T>(this IBulkObservableCollection<T> source, Func<T, bool> filter)
        {
            return new FilteredBulkObservableCollection<T>(source, filter, true);
        }

        /// <summary>
        /// Filtered copy whose filter is applied to an item when it arrives and on ReapplyFilter only.
        /// </summary>
        public static FilteredBulkObservableCollection<T> CreateFilteredCopyEvalOnce<T>(this IBulkObservableCollection<T> source, Func<T, bool> filter)
        {
            return new FilteredBulkObservableCollection<T>(source, filter, false);
        }

        /// <summary>
        /// Copy that follows the source on the calling thread's dispatcher. The source must be read
        /// and changed under syncLock.
        /// </summary>
        public static DispatchedBulkObservableCollection<T> CreateDispatchedCopy<T>(this IBulkObservableCollection<T> source, object syncLock)
        {
            return new DispatchedBulkObservableCollection<T>(source, syncLock);
        }

        private class TransformedBulkObservableCollection<TInput, TOutput> : TransformedBulkObservableCollectionBase<TInput, TOutput>
        {
            private readonly Func<TInput, TOutput> _transformNew;
            private readonly Func<TInput, TOutput, TOutput> _handlePropertyChanged;

            public TransformedBulkObservableCollection(IBulkObservableCollection<TInput> source,
                Func<TInput, TOutput> transformNew, Func<TInput, TOutput, TOutput> handlePropertyChanged)
            {
                _transformNew = transformNew;
                _handlePropertyChanged = handlePropertyChanged;
                InputCollection = source;
            }

            protected override TOutput TransformNew(TInput item)
            {
                return _transformNew(item);
            }

            protected override TOutput HandleInputPropertyChanged(TInput itemInput, TOutput itemExisting)
            {
                return _handlePropertyChanged == null ? itemExisting : _handlePropertyChanged(itemInput, itemExisting);
            }
        }
    }
}
