/*
 * Carries one unsigned frame number to handlers of a released-frame event; it is set in the
 * constructor and exposed through a read-only property.
 */
using System;

namespace BelveTor.Model
{
    public class ReleasedFrameEventArgs : EventArgs
    {
        #region Fields

        private readonly uint _ReleasedFrameNumber;

        #endregion

        #region Construction

        public ReleasedFrameEventArgs(uint releasedFrameNumber)
        {
            _ReleasedFrameNumber = releasedFrameNumber;
        }

        #endregion

        #region Public Properties

        public uint ReleasedFrameNumber { get { return _ReleasedFrameNumber; } }

        #endregion

    }
}
