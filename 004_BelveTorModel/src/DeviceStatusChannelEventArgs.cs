/*
 * Hands event handlers a BinaryReader and a byte count; the reader reference is stored as given,
 * so handlers read from the raiser's own stream.
 */
using System;
using System.IO;

namespace BelveTor.Model
{
    public class DeviceStatusChannelEventArgs : EventArgs
    {
        #region Fields

        private readonly BinaryReader _BinaryReader;

        /// <summary>
        /// Not readonly, but nothing in this class changes it after construction.
        /// </summary>
        private int _StreamLengthBytes;

        #endregion

        #region Construction

        public DeviceStatusChannelEventArgs(BinaryReader binaryReader, int streamLengthBytes)
        {
            _BinaryReader = binaryReader;
            _StreamLengthBytes = streamLengthBytes;
        }

        #endregion

        #region Public Properties

        public BinaryReader BinaryReader { get { return _BinaryReader; } }
        public int StreamLengthBytes { get { return _StreamLengthBytes; } }

        #endregion
    }
}
