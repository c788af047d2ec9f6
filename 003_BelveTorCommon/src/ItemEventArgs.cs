/*
 * Event arguments that carry one item of any type, which can be set after construction.
 */
using System;

namespace BelveTor.Common
{
    public class ItemEventArgs<T> : EventArgs
    {
	    public T Item { get; set; }

        public ItemEventArgs() { }

        public ItemEventArgs(T item)
        {
            Item = item;
        }
    }
}
