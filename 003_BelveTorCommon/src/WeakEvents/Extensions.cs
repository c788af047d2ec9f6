/*
 * Extension methods for subscribing to events without the subscription keeping the listener alive.
 * The WeakSubscribe overloads hold the target only through a WeakReference. They give an
 * EventInfo's add/remove pair a handler that forwards to the action while the target lives and
 * removes itself once the target is collected, and they return the Scope from EventInfo.Subscribe.
 * The other methods wrap WPF's PropertyChangedEventManager, WeakEventManager and
 * CollectionChangedEventManager, and each throws ArgumentNullException for a null source.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using BelveTor.Common.Collections;

namespace BelveTor.Common.WeakEvents
{
	public static class Extensions
	{
        /// <summary>
        /// Add/remove pair for CollectionChangedBulk, used by CollectionChangedBulkWeakSubscribe.
        /// </summary>
        public static EventInfo<IBulkObservableCollection, NotifyCollectionChangedEventHandler>
            CollectionChangedBulkInfo = new EventInfo<IBulkObservableCollection, NotifyCollectionChangedEventHandler>(
            (s, eh) => s.CollectionChangedBulk += eh,
            (s, eh) => s.CollectionChangedBulk -= eh);

        /// <summary>
        /// This resolves to the four-type-parameter WeakSubscribe, because
        /// NotifyCollectionChangedEventHandler is not an EventHandler&lt;T&gt;.
        /// </summary>
        public static Scope CollectionChangedBulkWeakSubscribe<TTarget>(this IBulkObservableCollection source, TTarget target, Action<TTarget, object, NotifyCollectionChangedEventArgs> action) where TTarget : class
        {
            return CollectionChangedBulkInfo.WeakSubscribe(source, target, action);
        }

        public static EventInfo<INotifyPropertyChanged, PropertyChangedEventHandler>
            PropertyChangedInfo = new EventInfo<INotifyPropertyChanged, PropertyChangedEventHandler>(
            (s, eh) => s.PropertyChanged += eh,
            (s, eh) => s.PropertyChanged -= eh);

		/// <summary>
		/// For the same reason this also uses the four-type-parameter overload, after rejecting a
		/// null source.
		/// </summary>
		public static Scope PropertyChangedWeakSubscribe<TTarget>(this INotifyPropertyChanged source, TTarget target, Action<TTarget,object, PropertyChangedEventArgs> action) where TTarget : class
		{
		    if (source == null)
		        throw new ArgumentNullException("source");

            return PropertyChangedInfo.WeakSubscribe(source, target, action);
		}

        /// <summary>
        /// The action gets the target as its first argument, so it does not need to capture it. An
        /// action that captures the target, or is an instance method on it, keeps the target alive
        /// through the source, and the weak reference then never clears.
        /// </summary>
        public static Scope WeakSubscribe<TSource, TTarget, TEventArgs>(this EventInfo<TSource, EventHandler<TEventArgs>> info, TSource source, TTarget target, Action<TTarget, object, TEventArgs> action) 
            where TTarget : class where TEventArgs : EventArgs
        {
            // Because trackResurrection is false, Target returns null once the target has been
            // collected.
            WeakReference weakTarget = new WeakReference(target, false);
            // Assigned null first so the lambda can refer to itself when it unsubscribes.
            EventHandler<TEventArgs> handler = null;
            handler = (s, e) =>
            {
                TTarget tar = (TTarget)weakTarget.Target;
                if (tar != null)
                {
                    action(tar, s, e);
                }
                else
                {
                    // The handler removes itself only the next time the event fires after the
                    // target is gone. Until then the source holds this small closure, not the
                    // target.
                    info.RemoveHandler(source, handler);
                }
            };

            return info.Subscribe(source, handler);
        }

        /// <summary>
        /// Variant for custom delegate types. The forwarding logic is built as an Action&lt;object,
        /// TEventArgs&gt; and converted by DelegateUtility.Cast, so TEventHandler must have a
        /// compatible (object sender, TEventArgs args) signature or Delegate.CreateDelegate throws.
        /// </summary>
        public static Scope WeakSubscribe<TSource, TTarget, TEventArgs, TEventHandler>(this EventInfo<TSource, TEventHandler> info, TSource source, TTarget target, Action<TTarget, object, TEventArgs> action)
            where TTarget : class where TEventArgs : EventArgs where TEventHandler : class
        {
            TEventHandler handler;
            WeakReference weakTarget = new WeakReference(target, false);
            handler = null;
            Action<object, TEventArgs> safeAction = (arg1, arg2) =>
            {
                TTarget tar = (TTarget)weakTarget.Target;
                if (tar != null)
                {
                    action(tar, arg1, arg2);
                }
                else
                {
                    // By the time the event fires, handler holds the converted delegate, so this
                    // removes the same instance that was subscribed.
                    info.RemoveHandler(source, handler);
                }
            };
            handler = DelegateUtility.Cast<TEventHandler>(safeAction);

            return info.Subscribe(source, handler);
        }

		#region PropertyChangedEventManager
		/// <summary>
		/// Minimize usage of this. It is only to be used where 
		/// 1) You must add the event registration
		/// 2) WPF Binding: the listener class receives events
		/// </summary>
		/// <param name="source"></param>
		/// <param name="propertyName"></param>
		/// <param name="action"></param>
		public static void AddWeakPropertyChangedEventHandler(this INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> action)
		{
		    if (source == null)
		        throw new ArgumentNullException("source");
            // Unlike WeakSubscribe, these methods return no Scope. Removal goes through the
            // matching Remove method with the same delegate and property name.
            PropertyChangedEventManager.AddHandler(source, action, propertyName);
		}

        public static void AddWeakPropertyChangedEventHandler(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> action)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            // An empty property name subscribes to changes of every property.
            PropertyChangedEventManager.AddHandler(source, action, String.Empty);
        }

        public static void RemoveWeakPropertyChangedEventHandler(this INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> action)
		{
            if (source == null)
                throw new ArgumentNullException("source");
            PropertyChangedEventManager.RemoveHandler(source, action, propertyName);
		}

        public static void RemoveWeakPropertyChangedEventHandler(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> action)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            PropertyChangedEventManager.RemoveHandler(source, action, String.Empty);
        }
		#endregion

		#region CancelEventHandler
		public static void AddWeakEventHandler<TSource>(this TSource source, string eventName, EventHandler<EventArgs> action)
		{
            if (source == null)
				throw new ArgumentNullException("source");
			// WeakEventManager<TSource, EventArgs> looks up the event by name on TSource, so
			// eventName must name an event of that type.
			WeakEventManager<TSource, EventArgs>.AddHandler(source, eventName, action);
		}

		public static void RemoveWeakEventHandler<TSource>(this TSource source, string eventName, EventHandler<EventArgs> action)
		{
            if (source == null)
				throw new ArgumentNullException("source");
			WeakEventManager<TSource, EventArgs>.RemoveHandler(source, eventName, action);
		}

		#endregion

        public static void AddWeakCollectionChangedHandler<TSource>(this TSource source, EventHandler<NotifyCollectionChangedEventArgs> action) where TSource : INotifyCollectionChanged
        {
            if (source == null)
                throw new ArgumentNullException("source");
            CollectionChangedEventManager.AddHandler(source, action);
        }

        public static void RemoveWeakCollectionChangedHandler<TSource>(this TSource source, EventHandler<NotifyCollectionChangedEventArgs> action) where TSource : INotifyCollectionChanged
        {
            if (source == null)
                throw new ArgumentNullException("source");
            CollectionChangedEventManager.RemoveHandler(source, action);
        }

	}
}
