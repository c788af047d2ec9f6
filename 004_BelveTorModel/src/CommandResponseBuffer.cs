/*
 * Provides a fixed 10,000,000-byte array for collecting a command response, wrapped in one
 * MemoryStream with a BinaryReader and a BinaryWriter that share its position. Two counters record
 * how many bytes the response should have and how many have arrived. Their setters only let them
 * grow, so Reset is the only way back to zero. BytesNeeded and BytesAvailable are derived from
 * these counters.
 */
using System;
using System.IO;

namespace BelveTor.Model
{
    public class CommandResponseBuffer
    {
        #region Data

        /// <summary>
        /// Because the stream is built on this fixed array, it cannot grow; writing past the end
        /// fails instead of reallocating.
        /// </summary>
        private static readonly int COMMAND_RESPONSE_BUFFER_SIZE = 10000000;

        private readonly MemoryStream _BufferStream;
        private readonly BinaryReader _BufferReader;
        private readonly BinaryWriter _BufferWriter;

        private readonly byte[] _Buffer = new byte[COMMAND_RESPONSE_BUFFER_SIZE];

        private int _ExpectedBytes;
        private int _TotalBytes;

        #endregion Data

        #region Constructor

        public CommandResponseBuffer()
        {
            _BufferStream = new MemoryStream(_Buffer, 0, COMMAND_RESPONSE_BUFFER_SIZE);
            _BufferReader = new BinaryReader(_BufferStream);
            _BufferWriter = new BinaryWriter(_BufferStream);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Rewinds the shared stream and zeroes both counters. The array contents are not cleared,
        /// so old bytes remain until they are overwritten.
        /// </summary>
        public void Reset()
        {
            _BufferStream.Position = 0;
            _ExpectedBytes = 0;
            _TotalBytes = 0;
        }

        #endregion Methods

        #region Properties

        public byte[] Buffer => _Buffer;

        public int ExpectedBytes
        {
            get { return _ExpectedBytes; }
            set
            {
                // Lower or equal values are silently ignored: setting 100 and then 80 leaves 100.
                if (value <= _ExpectedBytes)
                    return;
                else
                    _ExpectedBytes = value;
            }
        }

        public int TotalBytes
        {
            get { return _TotalBytes; }
            set
            {
                if (value <= _TotalBytes)
                    return;
                else
                    _TotalBytes = value;
            }
        }

        /// <summary>
        /// compute bytes needed (based on bytes expected and bytes read)
        /// </summary>
        public int BytesNeeded
        {
            get
            {
                // Example: 100 expected and 40 read give 60. The result goes negative if more was
                // read than expected.
                return _ExpectedBytes - _TotalBytes;
            }
        }

        /// <summary>
        /// compute number of bytes available in the buffer stream
        /// </summary>
        public int BytesAvailable
        {
            get
            {
                // Space left in the array after the bytes counted so far, independent of the
                // stream position.
                return COMMAND_RESPONSE_BUFFER_SIZE - _TotalBytes;
            }
        }

        #endregion Properties
    }
}
