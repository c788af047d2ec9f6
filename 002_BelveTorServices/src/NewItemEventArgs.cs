/*
 * Event payload carrying a single item of type T, fixed at construction.
 */
using System;

namespace BelveTor.Services
{
    public class NewItemEventArgs<T> : EventArgs
    {
        public T Item { get; private set; }

        public NewItemEventArgs(T item)
        {
            Item = item;
        }
    }
}
