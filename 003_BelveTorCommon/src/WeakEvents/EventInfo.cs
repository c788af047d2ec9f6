using System;

namespace BelveTor.Common.WeakEvents
{
    /// <summary>
    /// The add and remove accessors of one event of TSource, so that a handler can be attached to
    /// and detached from any source object.
    /// </summary>
    public class EventInfo<TSource, THandler>
    {
        private readonly Action<TSource, THandler> _addHandler;
        private readonly Action<TSource, THandler> _removeHandler;

        public EventInfo(Action<TSource, THandler> addHandler, Action<TSource, THandler> removeHandler)
        {
            _addHandler = addHandler;
            _removeHandler = removeHandler;
        }

        public void RemoveHandler(TSource source, THandler handler)
        {
            _removeHandler(source, handler);
        }

        /// <summary>
        /// Attaches handler to source's event; disposing the returned scope detaches it.
        /// </summary>
        public Scope Subscribe(TSource source, THandler handler)
        {
            _addHandler(source, handler);
            return Scope.Create(() => _removeHandler(source, handler));
        }
    }
}
