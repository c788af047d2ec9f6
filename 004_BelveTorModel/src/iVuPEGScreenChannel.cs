/*
 * Runs a remote screen session over one socket channel. Incoming frames are an export header plus
 * an optional payload; the newest payload is copied into a locked cache that UI code reads through
 * CopyCachedBuffer, so painting never blocks receiving. Outgoing cursor and keyboard events are
 * header-only import frames, sent one at a time under the transmit state. OnPostChannelConnect
 * starts the first header read and OnReceiveCompleted starts each next one, except after a
 * zero-length kickoff header, which records its reason and stops the loop.
 */
using System;
using System.IO;

namespace BelveTor.Model
{
    public class iVuPEGScreenChannel : BaseChannel
    {
        #region Fields

        private static readonly int SOCKET_TX_BUFFER_SIZE_BYTES = 10000;
        /// <summary>
        /// Also the largest payload accepted: OnReceiveCompleted aborts the connection when a
        /// header announces more than this many bytes, which keeps the receive buffer and the
        /// equally sized cache from overflowing.
        /// </summary>
        private static readonly int SOCKET_RX_BUFFER_SIZE_BYTES = 1000000;
        private static readonly int TRANSMIT_COMPLETION_TIMEOUT_MSEC = 10;
        private static readonly int RECEIVE_DETECTION_TIMEOUT_MSEC = 5;
        private static readonly int RECEIVE_COMPLETION_TIMEOUT_MSEC = 1;

        /// <summary>
        /// Tracks which part of a frame the pending read is for; IDLE after a reset or a failed
        /// frame, RECEIVED once a frame is complete, which only persists after a kickoff because
        /// other frames move straight on to the next header read.
        /// </summary>
        private enum ReceiveStateType
        {
            IDLE,
            RECEIVING_HEADER,
            RECEIVING_DATA,
            RECEIVED
        }

        /// <summary>
        /// Explicit values because the enum is converted to UInt16 and written into the outgoing
        /// cursor frame, so changing them changes what is sent.
        /// </summary>
        public enum CursorEventType
        {
            DOWN = 1,
            MOVE = 2,
            UP = 3,
        }

        public enum TransmitStateType
        {
            IDLE,
            TRANSMITTING_RELEASE_FRAME,
            WAITING_RESPONSE
        }
        /// <summary>
        /// Default reason used until a kickoff frame arrives; OnPreChannelConnect restores it on
        /// every connect.
        /// </summary>
        private uint _KickoffReason = Convert.ToUInt32(BelveTor.Model.Common.DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_DISABLED);
        private CursorEventType _CursorEventType;
        private ushort _CursorX;
        private ushort _CursorY;
        private bool _KickoffDetected;
        /// <summary>
        /// Set when an UP event could not be sent; OnSendCompleted sends it once the frame in
        /// flight finishes, so a release is not lost behind a DOWN or MOVE.
        /// </summary>
        private bool _CursorUpPending;
        private readonly MemoryCore.StandardExportHeader _StandardExportHeader = new MemoryCore.StandardExportHeader();
        private readonly MemoryCore.StandardImportHeader _StandardImportHeader = new MemoryCore.StandardImportHeader();
        private readonly ScopeServer.PublishChannelScopeEntries _PublishChannelScopeEntries;

        /// <summary>
        /// Shared by the header and payload reads, which both start at offset 0, so the payload
        /// overwrites the header bytes after they have been parsed.
        /// </summary>
        private byte[] _RXBuffer = new byte[SOCKET_RX_BUFFER_SIZE_BYTES];
        private readonly MemoryStream _RXMemoryStream;
        private readonly BinaryReader _RXBinaryReader;

        private int _RXBytesNeeded;
        private ReceiveStateType _RXState;
        private int _TotalFramesReceived;
        private int _RXCachedBytesReceived;

        private TransmitStateType _TXState;

        /// <summary>
        /// Sized for a header only, since every outgoing frame is written with a payload size of
        /// zero.
        /// </summary>
        private readonly byte[] _TXBuffer = new byte[MemoryCore.StandardImportHeader.HEADER_SIZE_BYTES];

        private readonly MemoryStream _TXMemoryStream;
        private readonly BinaryWriter _TXBinaryWriter;

        /// <summary>
        /// Guards _RXCachedBuffer and _RXCachedBytesReceived, which the receive path writes and
        /// CopyCachedBuffer reads.
        /// </summary>
        private object _RXCacheLock = new object();
        private byte[] _RXCachedBuffer = new byte[SOCKET_RX_BUFFER_SIZE_BYTES];
       #endregion

        #region Construction

        public iVuPEGScreenChannel(string channelName, ScopeServer.PublishChannelScopeEntries publishChannelScopeEntries)
            : base(
                channelName,
                ErrorHandling.ErrorLocationType.PORT_LIVE_DEVICE_STATUS,
                publishChannelScopeEntries,
                SOCKET_TX_BUFFER_SIZE_BYTES,
                SOCKET_RX_BUFFER_SIZE_BYTES,
                TRANSMIT_COMPLETION_TIMEOUT_MSEC,
                RECEIVE_DETECTION_TIMEOUT_MSEC,
                RECEIVE_COMPLETION_TIMEOUT_MSEC)
        {
            _PublishChannelScopeEntries = publishChannelScopeEntries;

            // The reader parses headers straight out of the bytes the socket writes into
            // _RXBuffer; its position is reset to 0 before each parse.
            _RXMemoryStream = new MemoryStream(_RXBuffer, 0, SOCKET_RX_BUFFER_SIZE_BYTES);
            _RXBinaryReader = new BinaryReader(_RXMemoryStream);

            _TXMemoryStream = new MemoryStream(_TXBuffer);
            _TXBinaryWriter = new BinaryWriter(_TXMemoryStream);
        }
        #endregion

        #region Member Functions

        /// <summary>
        /// Resets per-connection state so a reconnect starts with an empty cache, a zero frame
        /// count, idle receive and transmit states and no kickoff recorded.
        /// </summary>
        protected override void OnPreChannelConnect()
        {
            lock (_RXCacheLock)
            {
                _RXCachedBytesReceived = 0;
            }

            _TotalFramesReceived = 0;

            _RXBytesNeeded = 0;
            _RXState = ReceiveStateType.IDLE;

            _TXState = TransmitStateType.IDLE;
            _CursorUpPending = false;
            _KickoffDetected = false;
            _KickoffReason = Convert.ToUInt32(BelveTor.Model.Common.DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_DISABLED);
        }

        /// <summary>
        /// Starts the receive loop; from here on OnReceiveCompleted issues every following read.
        /// </summary>
        protected override void OnPostChannelConnect()
        {
            BeginReceiveNextUpdate();
        }

        /// <summary>
        /// Clearing the cached byte count makes CopyCachedBuffer report nothing cached once the
        /// channel goes down; the transmit state is left as is and reset by OnPreChannelConnect.
        /// </summary>
        protected override void OnPreChannelDisconnect()
        {
            lock (_RXCacheLock)
            {
                _RXCachedBytesReceived = 0;
            }
            ;
            _RXState = ReceiveStateType.IDLE;
            _RXBytesNeeded = 0;
        }

        protected override void OnPostChannelDisconnect()
        {
        }

        public void UpdateCursorEvent(CursorEventType cursorEventType, UInt16 cursorX, UInt16 cursorY)
        {
            _CursorEventType = cursorEventType;
            _CursorX = cursorX;
            _CursorY = cursorY;
            // Example: DOWN at (10,20) is sent at once and the stored type becomes MOVE; a MOVE to
            // (15,25) is only stored and goes out when the next frame completes; UP at (15,25) is
            // sent, and since the stored type then stays UP, frames stop triggering position
            // updates.
            if (_CursorEventType == CursorEventType.DOWN || _CursorEventType == CursorEventType.UP)
            {
                // Only UP is queued when Send returns false; a dropped DOWN is not retried.
                if (!SendCursorEvent(_CursorEventType, _CursorX, _CursorY) && _CursorEventType == CursorEventType.UP)
                {
                    _CursorUpPending = true;
                }
            }

            // Turning DOWN into MOVE makes each following received frame resend the current
            // position until an UP arrives.
            if (_CursorEventType == CursorEventType.DOWN)
            {
                _CursorEventType = CursorEventType.MOVE;
            }
        }

        /// <summary>
        /// Returns false when Send drops the frame because the link is down or a send is still
        /// in flight.
        /// </summary>
        private bool SendCursorEvent(CursorEventType cursorEventType, ushort cursorX, ushort cursorY)
        {
            _StandardImportHeader.PayloadType = MemoryCore.StandardImportHeader.IMPORT_HEADER_REMOTE_SESSION_CURSOR_EVENT;
            _StandardImportHeader.PayloadInfoSizeBytes = 0;
            _StandardImportHeader.WriteRemoteSessionCursorEventToUnion(Convert.ToUInt16(cursorEventType), cursorX, cursorY);

            return Send();
        }

        public bool SendKeyboardKey(object sender, ushort key)
        {
            _StandardImportHeader.PayloadType = MemoryCore.StandardImportHeader.IMPORT_HEADER_REMOTE_SESSION_KEYBOARD_EVENT;
            _StandardImportHeader.PayloadInfoSizeBytes = 0;
            _StandardImportHeader.WriteRemoteSessionKeyboardKeyToUnion(key);

            // The result of Send is discarded; the method returns true even when the key was
            // dropped because the link is down or another frame is in flight.
            Send();
            
            return true;
        }

        /// <summary>
        /// Allows one outgoing frame at a time: while _TXState is not IDLE further calls return
        /// false until OnSendCompleted resets it. Only the header bytes are sent.
        /// </summary>
        private bool Send()
        {
            if (!IsConnected)
            {
                return false;
            }

            if (_TXState != TransmitStateType.IDLE)
            {
                return false;
            }

            _TXState = TransmitStateType.IDLE;

            // Position returns to 0 before writing so the header always starts at byte 0 of
            // _TXBuffer, and again afterwards to leave the stream ready for the next frame.
            _TXMemoryStream.Position = 0;
            _StandardImportHeader.ToStream(_TXBinaryWriter);
            _TXMemoryStream.Position = 0;

            // Marks the channel busy before the send starts; IsTransmitting reports true until
            // OnSendCompleted.
            _TXState = TransmitStateType.TRANSMITTING_RELEASE_FRAME;

            StartSendingData(_TXBuffer, 0, _StandardImportHeader.HeaderSizeBytes, ChannelConstants.TRANSMIT_TIMED_OUT_MSEC, true);
            return true;
        }

        protected override void OnSendCompleted(int totalBytesSent)
        {
            // Frees the transmit slot first, so the queued UP below can pass the IDLE check in
            // Send.
            _TXState = TransmitStateType.IDLE;
            if (_CursorUpPending)
            {
                _CursorUpPending = false;
                SendCursorEvent(CursorEventType.UP, _CursorX, _CursorY);
            }
        }

        /// <summary>
        /// Arms a read for exactly one default-size export header at the start of _RXBuffer;
        /// returns false without reading when the socket is gone, which ends the loop.
        /// </summary>
        private bool BeginReceiveNextUpdate()
        {
            if (!IsConnected)
            {
                return false;
            }

            _RXBinaryReader.BaseStream.Position = 0;
            _RXBytesNeeded = MemoryCore.StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES;
            _RXState = ReceiveStateType.RECEIVING_HEADER;

            // Passes NO_TIMEOUT_MSEC as the first timeout here, while the payload read passes
            // RECEIVE_TIMED_OUT_MSEC in the same position.
            StartReceivingData(_RXBuffer, _RXBuffer.Length, 0, _RXBytesNeeded, ChannelConstants.NO_TIMEOUT_MSEC, ChannelConstants.RECEIVE_TIMED_OUT_MSEC);

            return true;
        }

        /// <summary>
        /// Advances the frame state machine: a finished header read either completes a zero-length
        /// frame or arms the payload read, and a finished payload read fills the cache and arms the
        /// next header. Any wrong byte count or unparsable header resets the state and aborts the
        /// connection.
        /// </summary>
        protected override void OnReceiveCompleted(int totalBytesReceived)
        {
            switch (_RXState)
            {
                case ReceiveStateType.RECEIVING_HEADER:
                    {
                        _RXBinaryReader.BaseStream.Position = 0;
                        // Any count other than the requested header size aborts the connection.
                        if (totalBytesReceived != _RXBytesNeeded)
                        {
                            _StandardExportHeader.Reset();
                            _RXBytesNeeded = 0;
                            _RXState = ReceiveStateType.IDLE;

                            var runtimeError = ErrorHandling.RuntimeError.Create(_ErrorLocation, ErrorHandling.ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN, "Invalid export header received");
                            AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
                        }
                        else if (_StandardExportHeader.FromStream(_RXBinaryReader, totalBytesReceived))
                        {
                            // Converting to a 64-bit value lets the range check catch negative
                            // sizes and sizes beyond the 1,000,000-byte buffer before the int cast
                            // below. Example: a header announcing 1,200,000 bytes is rejected; one
                            // announcing 400,000 arms a 400,000-byte payload read.
                            long payloadSizeBytes = Convert.ToInt64(_StandardExportHeader.PayloadInfo.SizeBytes);
                            if (payloadSizeBytes < 0 || payloadSizeBytes > _RXBuffer.Length)
                            {
                                _StandardExportHeader.Reset();
                                _RXBytesNeeded = 0;
                                _RXState = ReceiveStateType.IDLE;

                                var sizeError = ErrorHandling.RuntimeError.Create(_ErrorLocation, ErrorHandling.ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN, "Invalid export header received");
                                AbortConnection(ChannelStateType.CONNECTION_ABORTED, sizeError);
                                break;
                            }

                            _RXState = ReceiveStateType.RECEIVING_DATA;
                            _RXMemoryStream.Position = 0;

                            _RXBytesNeeded = (int)payloadSizeBytes;

                            // Header-only frames carry no payload, so the cache and the frame
                            // count stay unchanged.
                            if (_RXBytesNeeded == 0)
                            {
                                _RXState = ReceiveStateType.RECEIVED;
                                // A kickoff frame stores PayloadInstance as the reason and, unlike
                                // other header-only frames, starts no further read, so receiving
                                // on this connection stops here.
                                if (_StandardExportHeader.PayloadType == MemoryCore.StandardExportHeader.PAYLOAD_TYPE_REMOTE_SESSION_KICKOFF)
                                {
                                    _KickoffReason = _StandardExportHeader.PayloadInstance;
                                    _KickoffDetected = true;
                                }
                                else
                                {
                                    BeginReceiveNextUpdate();
                                    // Cursor moves go out after each completed frame, so their
                                    // rate follows the device's frame rate; if a send is still in
                                    // flight Send returns false and the position is sent with a
                                    // later frame.
                                    if (_CursorEventType == CursorEventType.MOVE)
                                    {
                                        SendCursorEvent(_CursorEventType, _CursorX, _CursorY);
                                    }
                                }
                            }
                            else
                            {
                                StartReceivingData(_RXBuffer, _RXBuffer.Length, 0, _RXBytesNeeded, ChannelConstants.RECEIVE_TIMED_OUT_MSEC, ChannelConstants.RECEIVE_TIMED_OUT_MSEC);
                            }
                        }
                        else
                        {
                            _StandardExportHeader.Reset();
                            _RXBytesNeeded = 0;
                            _RXState = ReceiveStateType.IDLE;
                            var runtimeError = ErrorHandling.RuntimeError.Create(_ErrorLocation, ErrorHandling.ErrorCodeType.E_CONNECTION_RECEIVE_PARSING_ERROR, "Invalid export header received");
                            AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
                        }
                    }
                    break;

                case ReceiveStateType.RECEIVING_DATA:
                    {
                        // Set before checking the count; the failure branch below overwrites it
                        // with IDLE.
                        _RXState = ReceiveStateType.RECEIVED;

                        if (totalBytesReceived != _RXBytesNeeded)
                        {
                            _RXBytesNeeded = 0;
                            _RXState = ReceiveStateType.IDLE;

                            var runtimeError = ErrorHandling.RuntimeError.Create(_ErrorLocation, ErrorHandling.ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN, "Invalid export header received");
                            AbortConnection(ChannelStateType.CONNECTION_ABORTED, runtimeError);
                        }
                        else
                        {
                            // Counts only frames with a payload; header-only and kickoff frames
                            // are not counted.
                            _TotalFramesReceived++;
                            // Copying under the lock keeps CopyCachedBuffer from seeing a byte
                            // count that does not match the contents; the copy fits because the
                            // payload is at most the receive buffer size, which equals the cache
                            // size.
                            lock (_RXCacheLock)
                            {
                                _RXCachedBytesReceived = totalBytesReceived;
                                Array.Copy(_RXBuffer, _RXCachedBuffer, totalBytesReceived);
                            }
                            // The next header read is armed right after the copy, so a slow reader
                            // of the cache never delays receiving.
                            BeginReceiveNextUpdate();
                            if (_CursorEventType == CursorEventType.MOVE)
                            {
                                SendCursorEvent(_CursorEventType, _CursorX, _CursorY);
                            }
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Payload frames received since the last connect.
        /// </summary>
        public int TotalFramesReceived { get { return _TotalFramesReceived; } }

        /// <summary>
        /// Purpose of this is to handle the scenario where the UI cannot paint a screen fast enough.  This way we don't
        /// hold up buffering new screens from the device, but instead the UI will just draw the cached screen again.
        /// </summary>
        /// <param name="targetBuffer">The target buffer of the caller.</param>
        /// <param name="bytesCopied">The amount of data copied into the targetBuffer.</param>
        /// <returns>False if nothing is cached or the targetBuffer is not long enough to copy the cached buffer, true otherwise.</returns>
        public bool CopyCachedBuffer(Byte[] targetBuffer, int targetBufferMaxLength, int targetBufferLength, out int bytesCopied, out bool buffersIdentical)
        {
            // Example: with 5,000 cached bytes, a caller passing targetBufferLength 5,000 and the
            // same bytes gets true, buffersIdentical true and bytesCopied 0, with nothing copied;
            // passing length 4,000 copies all 5,000 bytes and sets bytesCopied to 5,000.
            // targetBufferLength is only used in the identity check.
            lock (_RXCacheLock)
            {
                if (_RXCachedBytesReceived > 0)
                {
                    bytesCopied = 0;
                    buffersIdentical = true;

                    if (targetBufferMaxLength < _RXCachedBytesReceived)
                    {
                        bytesCopied = 0;
                        buffersIdentical = false;

                        return false;
                    }

                    // Bytes are compared only when the lengths match; the loop stops at the first
                    // difference.
                    if (targetBufferLength == _RXCachedBytesReceived)
                    {
                        for (int i = 0; i < _RXCachedBytesReceived; ++i)
                        {
                            if (_RXCachedBuffer[i] != targetBuffer[i])
                            {
                                buffersIdentical = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        buffersIdentical = false;
                    }

                    if (!buffersIdentical)
                    {
                        Array.Copy(_RXCachedBuffer, targetBuffer, _RXCachedBytesReceived);
                        bytesCopied = _RXCachedBytesReceived;
                    }

                    return true;
                }

                bytesCopied = 0;
                buffersIdentical = false;

                return false;
            }
        }

        #endregion

        #region Public Properties

        public bool IsTransmitting { get { return (_TXState == TransmitStateType.TRANSMITTING_RELEASE_FRAME); } }
        /// <summary>
        /// The setter lets the owner clear the flag after handling a kickoff; reconnecting also
        /// clears it.
        /// </summary>
        public bool KickoffDetected { get { return _KickoffDetected; } set { _KickoffDetected = value; } }
        public uint KickoffReason { get { return _KickoffReason; } }
        #endregion
    }
}
