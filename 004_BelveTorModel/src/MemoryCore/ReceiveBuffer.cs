using System;
using System.IO;

namespace BelveTor.Model.MemoryCore
{
    // Represents a receive buffer for analyzing incomming streams of data.

    public class ReceiveBuffer
    {

        /// <summary>
        /// Wraps the whole buffer, not just the received bytes; readers must check positions
        /// against BytesReceived themselves.
        /// </summary>
        private MemoryStream MemoryStream;
        private byte[] _Buffer;  // The struct received
        private int _BytesReceived; // What do I have so far?
        private int _BytesExpected;    // What do I need?

        public BinaryReader Reader 
        {
            get;
            private set;
        }

        /// <summary>
        /// The internal buffer. Its length is the total allocated size, no less than BytesReceived.
        /// </summary>
        public byte[] Buffer
        {
            get 
            {
                return _Buffer;
            }
            // Replacing the buffer also rebuilds the stream and Reader, so any reader obtained
            // earlier still points at the old array.
            private set
            {
                MemoryStream = new MemoryStream(value, 0, value.Length);
                Reader = new BinaryReader(MemoryStream);
                _Buffer = value;
            }
        }

        public int BytesNeeded
        {
            get 
            {
                // Negative only if more bytes were counted than expected; callers treat positive
                // as incomplete.
                return BytesExpected - BytesReceived;
            }
        }


        /// <summary>
        /// The amount of bytes actually received. Must be increased when bytes are received.
        /// Is reset to zero in Prepare.
        /// </summary>
        public int BytesReceived
        {
            get
            {
                return _BytesReceived;
            }

            set
            {
                // Error if consumer of this class attempts an illegal operation.
                if (value > Buffer.Length)
                {
                    throw new System.Exception("Receive Buffer Overflow");
                }
                _BytesReceived = value;
            }
        }

        /// <summary>
        /// The amount of bytes we want. Must not be zero when prepared.
        /// </summary>
        public int BytesExpected
        {
            get
            {
                return _BytesExpected;
            }

            private set
            {
                // How many bytes to expect?
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value");

                _BytesExpected = value;
            }
        }

        // Constructor and helper methods.

        public ReceiveBuffer(int startingSize = 0)
        {
            _BytesReceived = 0;
            _BytesExpected = 0;
            // With the default size 0, Prepare must grow the buffer before any bytes can be
            // counted.
            Buffer = new byte[startingSize];
        }


        /// <summary>
        /// Forget everything and zero out members.
        /// </summary>
        public void Reset()
        {
            // Leaves the buffer and Reader as they are; only the counters are cleared, so data
            // stays until overwritten.
            _BytesReceived = 0;
            _BytesExpected = 0;
        }

        /// <summary>
        /// Grows the buffer if needed and sets the amount of bytes expected.
        /// </summary>
        public void Prepare(int bytesExpected)
        {
            // Will we ever need a buffer bigger than the internal buffer?
            if (Buffer.Length < bytesExpected)
                Buffer = new byte[bytesExpected];
            BytesReceived = 0;
            // Throws for zero or negative, leaving BytesReceived already reset to 0.
            BytesExpected = bytesExpected;       
        }


        /// <summary>
        /// Supplied so that the consumer of this class can analyze the received data.
        /// The BinaryReader can read the amount of bytes received so far.
        /// No need for adjusting the stream position.
        /// </summary>
        public BinaryReader GetReader()
        {
            // A fresh stream limited to BytesReceived, so reads past the received data hit end of
            // stream.
            return new BinaryReader(new MemoryStream(Buffer, 0, BytesReceived));
        }
    }
}
