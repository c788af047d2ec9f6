/*
 * Carries one ChannelStateType value to handlers of a channel state event; it is fixed in the
 * constructor and only readable afterwards.
 */
using System;

namespace BelveTor.Model
{
    public class ChannelStateEventArgs : EventArgs
    {
        #region Fields

        private readonly ChannelStateType _EventType;

        #endregion

        #region Construction

        public ChannelStateEventArgs(ChannelStateType eventType)
        {
            _EventType = eventType;
        }

        #endregion

        #region Public Properties

        public ChannelStateType EventType { get { return _EventType; } }

        #endregion

    }
}
