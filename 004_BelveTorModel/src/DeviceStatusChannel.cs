/*
 * Receives status updates from a device as a fixed-size export header followed by a payload whose
 * length the header states. It keeps the latest complete payload in a cache for readers on other
 * threads. Once connected, BeginReceiveNextUpdate asks the base channel for the header bytes.
 * OnReceiveCompleted then steps a small state machine: it parses the header, requests the payload,
 * checks its length, copies it into the cache under _RXCacheLock and loops back for the next
 * header. A header or payload length mismatch or a header parse failure resets the state and
 * aborts the connection. The connect and disconnect hooks clear the cache, so data from an earlier
 * session is not served after a reconnect.
 */
using System;
using System.Linq;
using System.IO;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model {
    public class DeviceStatusChannel : BaseChannel {
        #region "Constants"
        private static readonly int SOCKET_TX_BUFFER_SIZE_BYTES = 100;                    // bytes
        /// <summary>
        /// Also caps the payload size: any header announcing more than this many bytes aborts the
        /// connection.
        /// </summary>
        private static readonly int SOCKET_RX_BUFFER_SIZE_BYTES = 1000;                   // bytes
        private static readonly int TRANSMIT_COMPLETION_TIMEOUT_MSEC = 10;                 // msec
        private static readonly int RECEIVE_DETECTION_TIMEOUT_MSEC = 100;                 // msec
        private static readonly int RECEIVE_COMPLETION_TIMEOUT_MSEC = 10;                 // msec
        #endregion

        #region "Class members"
        /// <summary>
        /// A single header instance, reset before each update and again on every error path.
        /// </summary>
        private readonly StandardExportHeader _StandardExportHeader = new StandardExportHeader();
        private readonly ScopeServer.PublishChannelScopeEntries _PublishChannelScopeEntries;
        #endregion

        #region "Utility members for receiving"
        /// <summary>
        /// One working buffer for both phases; the header and then the payload land at offset 0, so
        /// the payload overwrites the header bytes.
        /// </summary>
        private byte[] _RXBuffer = new byte[SOCKET_RX_BUFFER_SIZE_BYTES];
        /// <summary>
        /// Reads through this stream see the bytes in _RXBuffer directly, without copying.
        /// </summary>
        private readonly System.IO.MemoryStream _RXMemoryStream;
        private readonly System.IO.BinaryReader _RXBinaryReader;
        /// <summary>
        /// The byte count expected for the current phase; the completed receive total must equal it
        /// exactly.
        /// </summary>
        private int _RXBytesNeeded = 0;
        private ReceiveStateType _RXState = ReceiveStateType.IDLE;
        #endregion

        #region "Supporting setup/takedown routines"
        /// <summary>
        /// Empties the cache so that CopyCachedBuffer returns false until the first full update of
        /// the new connection arrives.
        /// </summary>
        protected override void OnPreChannelConnect() {
            lock (this._RXCacheLock) {
                this._RXCachedBytesReceived = 0;
            }
            this._RXBytesNeeded = 0;
            this._RXState = ReceiveStateType.IDLE;
        }

        /// <summary>
        /// Starts the receive loop; after this it re-arms itself from OnReceiveCompleted.
        /// </summary>
        protected override void OnPostChannelConnect() {
            this.BeginReceiveNextUpdate();
        }

        /// <summary>
        /// Same reset as before connecting, so a later reader gets no stale update.
        /// </summary>
        protected override void OnPreChannelDisconnect() {
            lock (this._RXCacheLock) {
                this._RXCachedBytesReceived = 0;
            }
            this._RXState = ReceiveStateType.IDLE;
            this._RXBytesNeeded = 0;
        }

        protected override void OnPostChannelDisconnect() {
        }
        #endregion

        #region "Module-specific RX buffer locking"
        /// <summary>
        /// Guards _RXCachedBuffer and _RXCachedBytesReceived, which the receive callback writes and
        /// CopyCachedBuffer reads, possibly from another thread.
        /// </summary>
        private object _RXCacheLock = new object();
        private byte[] _RXCachedBuffer = new byte[SOCKET_RX_BUFFER_SIZE_BYTES];
        /// <summary>
        /// Zero means no complete update is cached yet.
        /// </summary>
        private int _RXCachedBytesReceived;
        #endregion

        public DeviceStatusChannel(string channelName, ScopeServer.PublishChannelScopeEntries publishChannelScopeEntries)
            : base(channelName, ErrorHandling.ErrorLocationType.PORT_LIVE_DEVICE_STATUS,
                    publishChannelScopeEntries, SOCKET_TX_BUFFER_SIZE_BYTES, SOCKET_RX_BUFFER_SIZE_BYTES,
                    TRANSMIT_COMPLETION_TIMEOUT_MSEC, RECEIVE_DETECTION_TIMEOUT_MSEC, RECEIVE_COMPLETION_TIMEOUT_MSEC) {
            // put in the accessors
            this._PublishChannelScopeEntries = publishChannelScopeEntries;
            // The stream spans the whole fixed buffer and cannot grow, so reads stay inside the
            // received data's array.
            this._RXMemoryStream = new MemoryStream(this._RXBuffer, 0, SOCKET_RX_BUFFER_SIZE_BYTES);
            this._RXBinaryReader = new BinaryReader(this._RXMemoryStream);
        }

        /// <summary>
        /// IDLE and RECEIVED take no action in OnReceiveCompleted; only the two receiving states
        /// do.
        /// </summary>
        private enum ReceiveStateType : int {
            IDLE = 0,           // do nothing
            RECEIVING_HEADER,   // waiting for the export header
            RECEIVING_DATA,     // waiting for the payload
            RECEIVED,           // done receiving
        }

        #region "Background receiving support"
        /// <summary>
        /// Returns false, and starts nothing, when the channel is not connected.
        /// </summary>
        private bool BeginReceiveNextUpdate() {
            if (!this.IsConnected)
                return false;
            // reset
            this._StandardExportHeader.Reset();
            // start looking for the header
            this._RXBinaryReader.BaseStream.Position = 0;
            // The header size is fixed, so the first read always asks for exactly this many bytes.
            this._RXBytesNeeded = StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES;
            // ensure clean state
            this._RXState = ReceiveStateType.RECEIVING_HEADER;
            // The initial timeout for the header is NO_TIMEOUT_MSEC, while the payload read uses
            // RECEIVE_TIMED_OUT_MSEC for both timeouts.
            this.StartReceivingData(this._RXBuffer, this._RXBuffer.Length, 0, this._RXBytesNeeded,
                ChannelConstants.NO_TIMEOUT_MSEC, ChannelConstants.RECEIVE_TIMED_OUT_MSEC);
            return true;
        }

        // override for implementing ReceiveCallback stream reading
        protected override void OnReceiveCompleted(int totalBytesReceived) {
            // Dispatches on the phase that was being received when the read completed.
            switch (this._RXState) {
                case ReceiveStateType.RECEIVING_HEADER: {
                        // Rewinds so the header is parsed from byte 0, where the receive placed
                        // it.
                        this._RXBinaryReader.BaseStream.Position = 0;
                        // The header was received, set the new expected length
                        if (totalBytesReceived != this._RXBytesNeeded) {
                            // header size mismatch, abort the connection
                            this._StandardExportHeader.Reset();
                            this._RXBytesNeeded = 0;
                            this._RXState = ReceiveStateType.IDLE;

                            ErrorHandling.RuntimeError runtimeError = ErrorHandling.RuntimeError.Create(this._ErrorLocation,
                                ErrorHandling.ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN, "Invalid export header received");
                            this.AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
                        }
                        else {
                            // Parses the header from the rewound buffer; a false result is treated
                            // as a parse error.
                            if (this._StandardExportHeader.FromStream(this._RXBinaryReader, totalBytesReceived)) {
                                // the payload size is sent as a 64-bit value
                                decimal payloadSizeBytes = Convert.ToDecimal(this._StandardExportHeader.PayloadInfo.SizeBytes);
                                if (payloadSizeBytes < 0 || payloadSizeBytes > this._RXBuffer.Length) {
                                    // payload does not fit the receive buffer, abort the connection
                                    this._StandardExportHeader.Reset();
                                    this._RXBytesNeeded = 0;
                                    this._RXState = ReceiveStateType.IDLE;

                                    ErrorHandling.RuntimeError runtimeError = ErrorHandling.RuntimeError.Create(this._ErrorLocation,
                                        ErrorHandling.ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN, "Invalid export header received");
                                    this.AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
                                }
                                else {
                                    // Switches the phase before issuing the read, so its
                                    // completion is handled as payload.
                                    this._RXState = ReceiveStateType.RECEIVING_DATA;
                                    this._RXMemoryStream.Position = 0;
                                    this._RXBytesNeeded = (int)payloadSizeBytes;
                                    // The payload is received at offset 0, over the header bytes
                                    // already parsed.
                                    this.StartReceivingData(this._RXBuffer, this._RXBuffer.Length, 0, this._RXBytesNeeded,
                                        ChannelConstants.RECEIVE_TIMED_OUT_MSEC, ChannelConstants.RECEIVE_TIMED_OUT_MSEC);
                                }
                            }
                            else {
                                // header could not be parsed, abort the connection
                                this._StandardExportHeader.Reset();
                                this._RXBytesNeeded = 0;
                                this._RXState = ReceiveStateType.IDLE;

                                ErrorHandling.RuntimeError runtimeError = ErrorHandling.RuntimeError.Create(this._ErrorLocation,
                                    ErrorHandling.ErrorCodeType.E_CONNECTION_RECEIVE_PARSING_ERROR, "Invalid export header received");
                                this.AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
                            }
                        }
                    }
                    break;
                case ReceiveStateType.RECEIVING_DATA: {
                        // Marks the update as done; this is overwritten with IDLE on a mismatch,
                        // or with RECEIVING_HEADER by BeginReceiveNextUpdate.
                        this._RXState = ReceiveStateType.RECEIVED;
                        // final data was received
                        // but we could have mismatched BytesNeeded due to an PayloadSize read from the export
                        // that didn't match the actual total

                        if (totalBytesReceived != this._RXBytesNeeded) {
                            // payload size mismatch, abort the connection
                            this._StandardExportHeader.Reset();
                            this._RXBytesNeeded = 0;
                            this._RXState = ReceiveStateType.IDLE;

                            ErrorHandling.RuntimeError runtimeError = ErrorHandling.RuntimeError.Create(this._ErrorLocation,
                            ErrorHandling.ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN, "Invalid export header received");
                            this.AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
                        }
                        else {
                            // Copies under the lock, so a concurrent CopyCachedBuffer sees either
                            // the previous update or this one, never a mix.
                            lock (this._RXCacheLock) {
                                this._RXCachedBytesReceived = totalBytesReceived;
                                Array.Copy(this._RXBuffer, this._RXCachedBuffer, totalBytesReceived);
                            }
                            // Re-arms the loop for the next header once the cache is updated.
                            this.BeginReceiveNextUpdate();
                        };
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true when an update is cached and targetBuffer can hold it. targetBufferLength
        /// is the number of bytes the caller already holds. For example, with 120 bytes cached, a
        /// 120-byte target holding equal bytes gives buffersIdentical true, bytesCopied 0 and no
        /// copy. A target of length 100 gets all 120 bytes copied, with bytesCopied 120.
        /// </summary>
        public bool CopyCachedBuffer(byte[] targetBuffer,
            int targetBufferMaxLength, int targetBufferLength,
            out int bytesCopied, out bool buffersIdentical) {
            lock (this._RXCacheLock) {
                if (this._RXCachedBytesReceived > 0) {
                    // always initialize
                    bytesCopied = 0;
                    buffersIdentical = true;
                    // A target whose maximum is smaller than the cache receives nothing and the
                    // method returns false.
                    if (targetBufferMaxLength < _RXCachedBytesReceived) {
                        // caller buffer is too short to receive our entire cache
                        bytesCopied = 0;
                        buffersIdentical = false;
                        // there are bytes in the cache, so returning true
                        // would be the correct return type, but I don't want to
                        // force the caller to determine this, so we just force a 
                        // false return so that the  caller's error handling logic sees
                        // a non-happy path
                        return false;
                    }
                    // Bytes are compared only when the lengths match; a different length counts as
                    // changed.
                    if (targetBufferLength == this._RXCachedBytesReceived) {
                        for (int i = 0; i < this._RXCachedBytesReceived; i++) {
                            if (this._RXCachedBuffer[i] != targetBuffer[i]) {
                                buffersIdentical = false;
                                break;
                            }
                        }
                    }
                    else {
                        // if the target array hasn't been filled with at least the same
                        // number of bytes as our cached array then we need to copy the cached
                        // array
                        buffersIdentical = false;
                    }

                    // The whole cached update is copied from index 0 only when it differs.
                    if (!buffersIdentical) {
                        Array.Copy(this._RXCachedBuffer, targetBuffer, this._RXCachedBytesReceived);
                        bytesCopied = this._RXCachedBytesReceived;
                    }
                    return true;
                }
                else {
                    // No update has been cached yet, or the cache was cleared by connect or
                    // disconnect.
                    bytesCopied = 0;
                    buffersIdentical = false;
                    return false;
                }
            }
        }
        #endregion
    }
}
