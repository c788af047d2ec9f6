/*
 * Collects reasons to stop or warn before a close, through a CloseRequested event on two
 * process-wide manager instances, one for the application and one for the connection.
 * QueryWarnings raises the event with a fresh argument object. Each handler may add CloseWarning
 * items to its list, and the method returns a copy of what was collected. ClosePreventer
 * subscribes a handler to the connection instance for its lifetime and unsubscribes it on Dispose.
 * Each warning carries a message key, whether closing may continue, and an optional clear
 * callback.
 */
using System;
using System.Collections.Generic;
using BelveTor.Common.WeakEvents;
using BelveTor.Languages;

namespace BelveTor.Model.CloseInterrupt
{
    public class CloseInterruptManager
    {
        #region Fields
        private static readonly CloseInterruptManager _ApplicationInstance = new CloseInterruptManager();
        private static readonly CloseInterruptManager _ConnectionInstance = new CloseInterruptManager();
        #endregion // Fields

        #region Events

        /// <summary>
        /// Wraps the add and remove accessors of CloseRequested in lambdas, so the weak-event
        /// helper can attach and detach handlers on any manager instance.
        /// </summary>
        public static EventInfo<CloseInterruptManager, EventHandler<CloseRequestedEventArgs>> CloseRequestedInfo = new EventInfo<CloseInterruptManager, EventHandler<CloseRequestedEventArgs>>( ( s, eh ) => s.CloseRequested += eh, ( s, eh ) => s.CloseRequested -= eh );
        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        #endregion // Events

        #region Public Properties

        public static CloseInterruptManager ApplicationInstance
        {
            get { return _ApplicationInstance; }
        }


        public static CloseInterruptManager ConnectionInstance
        {
            get { return _ConnectionInstance; }
        }

        #endregion // Public Properties

        #region Public Methods

        /// <summary>
        /// This is a weak event subscription
        /// </summary>
        public Scope CloseRequestedWeakSubscribe<TTarget>( TTarget target, Action<TTarget, object, CloseRequestedEventArgs> action ) where TTarget : class
        {
            // Subscribes through CloseRequestedInfo with this instance as the event source. The
            // returned Scope comes from the weak-subscription helper.
            return CloseRequestedInfo.WeakSubscribe( this, target, action );
        }


        /// <summary>
        /// With no subscribers the event is not raised and the result is an empty list. Handlers
        /// run in subscription order and all add to the same Warnings list.
        /// </summary>
        public List<CloseWarning> QueryWarnings()
        {
            CloseRequestedEventArgs args = new CloseRequestedEventArgs();

            if ( CloseRequested != null )
            {
                CloseRequested( this, args );
            }

            // Copies the warnings into a new list, so the caller gets a list that is separate from
            // the event arguments.
            List<CloseWarning> warnings = new List<CloseWarning>();
            warnings.AddRange( args.Warnings );

            return warnings;
        }
        #endregion // Public Methods
    }


    /// <summary>
    /// Ties a CloseRequested handler on ConnectionInstance to an object's lifetime. It never
    /// touches ApplicationInstance.
    /// </summary>
    public class ClosePreventer : IDisposable
    {
        #region Fields

        private EventHandler<CloseRequestedEventArgs> _Handler;

        #endregion // Fields

        #region Constructors

        public ClosePreventer( EventHandler<CloseRequestedEventArgs> handler )
        {
            _Handler = handler;
            CloseInterruptManager.ConnectionInstance.CloseRequested += _Handler;
        }
        #endregion // Constructors

        #region IDisposable Members

        public void Dispose()
        {
            // Removes the same delegate that was added. A second Dispose is harmless, because
            // removing a handler that is not subscribed does nothing.
            CloseInterruptManager.ConnectionInstance.CloseRequested -= _Handler;
        }
        #endregion
    }


    public class CloseRequestedEventArgs : EventArgs
    {
        public CloseRequestedEventArgs()
        {
            // Every argument object starts with an empty list, so handlers can add to it without a
            // null check.
            Warnings = new List<CloseWarning>();
        }


        public List<CloseWarning> Warnings { get; private set; }
    }


    public class CloseWarning
    {
        public delegate void ClearDelegateType();

        #region Fields
        private ClearDelegateType _Clear;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// By default a warning allows closing to continue and has no clear callback.
        /// </summary>
        public CloseWarning( TextKey message, bool allowContinue = true, ClearDelegateType clear = null )
        {
            Message = message;
            AllowContinue = allowContinue;
            _Clear = clear;
        }
        #endregion // Constructors

        #region Public Properties
        public TextKey Message { get; private set; }


        public bool AllowContinue { get; private set; }


        /// <summary>
        /// May be null when no callback was passed to the constructor.
        /// </summary>
        public ClearDelegateType Clear
        {
            get { return _Clear; }
        }
        #endregion // Public Properties
    }
}
