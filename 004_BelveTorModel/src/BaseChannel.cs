using BelveTor.Common;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BelveTor.Model
{
    /// <summary>
    /// All socket I/O and every state change happen on a single worker thread. Public methods only
    /// enqueue messages and signal the event, so the socket is never touched concurrently.
    /// </summary>
    public abstract class BaseChannel
    {
        /// <summary>
        /// -1 equals Timeout.Infinite for WaitOne, so the worker sleeps until a message arrives.
        /// </summary>
        private static readonly int CHANNEL_INDEFINITE_MESSAGE_PEND_TIMEOUT_MSEC = -1;   // Wait forever
        private static readonly int CHANNEL_IDLE_MESSAGE_PEND_TIMEOUT_MSEC = 1000;       // Wait maximum one second
        private static readonly int CHANNEL_CONNECTING_MESSAGE_PEND_TIMEOUT_MSEC = 25;   // Wait maximum 25ms
        private static readonly int CHANNEL_RAPID_MESSAGE_PEND_TIMEOUT_MSEC = 1;         // Wait maximum one millisecond
        private static readonly int CHANNEL_POLLING_MESSAGE_PEND_TIMEOUT_MSEC = 5;       // Wait maximum five millisecond
        private static readonly int CHANNEL_DEQUEUE_RETRY_MESSAGE_PEND_TIMEOUT = 50;     // Wait maximum fifty millisecond
        /// <summary>
        /// A non-null array is needed even for the zero-length probe sends. Its content is never
        /// sent.
        /// </summary>
        private readonly byte[] _ChannelDummySendBuffer = new byte[1];  // Used for zero-length sends
        public enum State
        {
            CONNECTING,
            CONNECTED,
            DISCONNECTED
        }

        public enum UnboundReceiveAction
        {
            RECEIVE_COMPLETED,
            RECEIVE_CONTINUE
        }

        private Socket _ChannelSocket;                // Socket instance (owned by THIS)
        private readonly ChannelStatus _ChannelStatus;                  // Encapsulates current channel state
        private State _ChannelState = State.DISCONNECTED; // Current socket state

        private readonly ConcurrentQueue<BaseChannelMessage> _ChannelMessages = new ConcurrentQueue<BaseChannelMessage>();
        private readonly AutoResetEvent _ChannelEvent = new AutoResetEvent(false);
        private readonly Stopwatch _ChannelConnectStopwatch = new Stopwatch();
        private readonly Stopwatch _ChannelTXStopwatch = new Stopwatch();
        private readonly Stopwatch _ChannelRXStopwatch = new Stopwatch();
        private readonly int _SocketTXBufferSizeBytes;
        private readonly int _SocketRXBufferSizeBytes;

        private Thread _ChannelThread;
        private readonly BaseChannelScopeEntries _ChannelScopeGroup;
        protected readonly ErrorLocationType _ErrorLocation;

        private readonly int _TXCompletionPollTimeoutMsec;
        private readonly int _RXDetectionPollTimeoutMsec;
        private readonly int _RXCompletionPollTimeoutMsec;
      	
        // Data only applicable while stream is in CONNECTING state
        private int _ConnectTimeoutMsec = 0;          // Current connect timeout in msec, zero if not set

        // Persistent data for current active transmit: only applicable while stream is in CONNECTED state.            
        private byte[] _ChannelTXBuffer = null;           // Reference to user transmit buffer
        private int _ChannelTXBufferOffset = 0;           // How many bytes is user buffer shifted relative to socket buffer
        private int _ChannelTXTotalBytes = 0;             // Total bytes to be transmitted
        private int _ChannelTXSentBytes = 0;              // Bytes transmitted
        private int _ChannelTXPreviousSentBytes = 0;      // Bytes transmitted on previous iteration        
        private int _ChannelTXTimeoutMsec = 0;            // Transmit timeout in msec, zero if none
        private bool _ChannelTXIsOverlapped = false;      // Indicates whether transmit is overlapped

        // Persistent data for current active receive: only applicable while stream is in CONNECTED state.  
        private byte[] _ChannelRXBuffer = null;           // Reference to user receive buffer
        private int _ChannelRXBufferMaxLength = 0;        // Size of buffer
        private int _ChannelRXBufferOffset = 0;           // How many bytes is user buffer shifted relative to socket buffer
        private int _ChannelRXRequiredBytes = 0;          // Required bytes to be received
        private int _ChannelRXReceivedBytes = 0;          // Bytes received
        private int _ChannelRXPreviousReceivedBytes = 0;  // Bytes received on previous iteration        
        private int _ChannelRXInitialTimeoutMsec = 0;     // Initial receive timeout in msec, zero if none
        private int _ChannelRXFinalTimeoutMsec = 0;       // Final receive timeout in msec after data was received, zero if none

        /// <summary>
        /// Invoked (before) establishing a connection
        /// 
        /// NOTE: This method executes on worker thread
        /// </summary>
        protected abstract void OnPreChannelConnect();

        /// <summary>
        /// Invoked (after) establishing a connection
        /// 
        /// NOTE: This method executes on worker thread
        /// </summary>
        protected abstract void OnPostChannelConnect();

        /// <summary>
        /// Invoked (before) disconnecting an existing connection
        /// 
        /// NOTE: This method executes on worker thread
        /// </summary>
        protected abstract void OnPreChannelDisconnect();

        /// <summary>
        /// Invoked (after) disconnecting an existing connection
        /// 
        /// NOTE: This method executes on worker thread
        /// </summary>
        protected abstract void OnPostChannelDisconnect();

        /// <summary>
        /// Invoked in response to channel state change
        /// </summary>
        public event EventHandler<ChannelStateEventArgs> PortStateEvent;
        
        /// <summary>
        /// Invoked to signal that a channel state has changed
        /// </summary>
        /// <param name="eventType"></param>
        protected void FirePortStateEvent(ChannelStateType eventType)
        {
            // Copy the delegate so that an unsubscribe on another thread between the null check
            // and the invoke cannot cause a null call.
            EventHandler<ChannelStateEventArgs> handlerCopy = PortStateEvent;

            if (handlerCopy != null)
            {
                using (new ScopeSentinel(_ChannelScopeGroup.EventPortState, true))
                {
                    handlerCopy(this, new ChannelStateEventArgs(eventType));
                }
            }
        }

        /// <summary>
        /// Virtual function invoked when a send request has completed
        /// </summary>
        /// <param name="totalBytesSent"></param>
        protected virtual void OnSendCompleted(int totalBytesSent)
        {
        }

        /// <summary>
        /// Virtual function invoked when a receive request has completed
        /// </summary>
        /// <param name="totalBytesReceived"></param>
        protected virtual void OnReceiveCompleted(int totalBytesReceived)
        {
        }

        /// <summary>
        /// Virtual function invoked when an unbound receive request has received data
        /// </summary>
        /// <param name="totalBytesReceived"></param>
        /// <param name="receiveAction"></param>
        protected virtual void OnReceiveUnbounded(int totalBytesReceived, out UnboundReceiveAction receiveAction)
        {
            // By default an unbounded receive completes after the first chunk of data is
            // delivered.
            receiveAction = UnboundReceiveAction.RECEIVE_COMPLETED;
        }

        /// <summary>
        /// Shutdown the socket
        /// </summary>
        private void ShutdownConnection(ChannelStateType channelStateType, RuntimeError errorInstance)
        {
            // Already disconnected
            if (_ChannelState == State.DISCONNECTED)
                return;

            // The Pre/Post disconnect hooks run inside this scope, so the DisconnectActive signal
            // spans the derived-class callbacks as well.
            using (new ScopeSentinel(_ChannelScopeGroup.DisconnectActive, true))
            {
                // Notify derived classes that we're about to disconnect channel
                OnPreChannelDisconnect();

                // Close and dispose of the current channel socket
                if (_ChannelSocket != null)
                {
                    // Give TCP/IP stack some time to process outstanding packets
                    // that might be awaiting acknowledgements
                    Thread.Sleep(ChannelConstants.DISCONNECTION_DELAY_MSEC);

                    // Shutdown and close channel connection gracefully (if possible)
                    try
                    {
                        _ChannelSocket.Shutdown(SocketShutdown.Both);
                        _ChannelSocket.Close();   // Gracefully closes the socket: either sending FIN or RESET
                    }
                    catch (Exception)
                    { }

                    // Discard socket - it is already in closed state so this just triggers dispose on finalizer thread.
                    _ChannelSocket.Dispose();
                    _ChannelSocket = null;
                }

                // Clear connection data & stop stopwatches
                _ChannelConnectStopwatch.Stop();
                _ChannelRXStopwatch.Stop();
                _ChannelTXStopwatch.Stop();

                // Specific to connecting state
                _ConnectTimeoutMsec = 0;         // No timeout

                // Specific to transmit operation             
                _ChannelTXBuffer = null;
                _ChannelTXBufferOffset = 0;
                _ChannelTXTotalBytes = 0;
                _ChannelTXSentBytes = 0;
                _ChannelTXPreviousSentBytes = 0;
                _ChannelTXTimeoutMsec = 0;         // No timeout
                _ChannelTXIsOverlapped = false;

                // Specific to receive operation
                _ChannelRXBuffer = null;
                _ChannelRXBufferMaxLength = 0;
                _ChannelRXBufferOffset = 0;
                _ChannelRXRequiredBytes = 0;
                _ChannelRXReceivedBytes = 0;
                _ChannelRXPreviousReceivedBytes = 0;
                _ChannelRXInitialTimeoutMsec = 0;  // No timeout
                _ChannelRXFinalTimeoutMsec = 0;    // No timeout

                // Enter disconnected state
                _ChannelState = State.DISCONNECTED;

                // Update scope reporting
                _ChannelScopeGroup.TXState.State = false;
                _ChannelScopeGroup.TXActive.State = false;
                _ChannelScopeGroup.RXState.State = false;
                _ChannelScopeGroup.RXActive.State = false;
                _ChannelScopeGroup.Connected.State = false;

                // Update the shared stream status object with final closed state
                _ChannelStatus.SetDisconnected(channelStateType, errorInstance);

                // Notify event sources that the socket port state has now changed
                OnPostChannelDisconnect();
                // The event fires last, after all fields are cleared, so listeners may immediately
                // queue a new OpenConnection.
                FirePortStateEvent(channelStateType);
            }
        }

        /// <summary>
        /// Check the existing connection user test framework to detect known failed state indications.
        /// 
        /// NOTE: This method is required because the .NET framework does not provide any exception
        /// or test API that accurately detects true connection state.  Lack of this detection can
        /// lead to deadlocked state loop waiting forever for an asynchronous receive to complete.
        /// </summary>
        /// <returns></returns>
        private bool ValidateExistingConnection()
        {
            // Hack to evaluate the current connection state 
            try
            {
                // Note: this needs to be done in two steps because .NET does not return reliable connection
                // state until after we attempt to send or receive some data
                _ChannelSocket.Send(_ChannelDummySendBuffer, 0, 0, SocketFlags.None);
            }
            catch (Exception exceptionInstance)
            {
                RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION, exceptionInstance);
                _ChannelScopeGroup.ConnectLost.PulseHigh(1);
                ShutdownConnection(ChannelStateType.CONNECTION_LOST, errorInstance);
                return false;
            }

            // Check connecting flag - if this does not report connected, then the connection has been lost
            if (!_ChannelSocket.Connected)
            {
                RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED,
                      "The connection was closed");
                _ChannelScopeGroup.ConnectLost.PulseHigh(2);
                ShutdownConnection(ChannelStateType.CONNECTION_LOST, errorInstance);
                return false;
            }

            // Connection preserved
            return true;
        }

        /// <summary>
        /// Process connect request
        /// </summary>
        /// <param name="message"></param>
        private void ProcessMessageChannelConnect(ChannelConnectMessage message)
        {
            // We only accept connect requests when we are in disconnect state
            if (_ChannelState != State.DISCONNECTED)
            {
                _ChannelScopeGroup.ConnectError.PulseHigh(1);
                return;
            }

            // Denote that we are beginning connection attempt
            _ChannelScopeGroup.SetConnectStarting();

            // Set Keep-Alive option in TCP/IP connection.  There is no concept of a persistent TCP/IP connection, so a zero-
            //  length written is performed periodically to ensure that the TCP/IP connection is still up.  If so, this returns quickly.  
            //  If not, then an exception is thrown.   This parameter sets the amount of time of idle after which the first Keep-Alive 
            //  packet is sent should a disconnection occur when no data is actively transferring.
            byte[] inValue = new byte[12];
            // Builds the 12-byte structure the KeepAliveValues IOControl expects: three
            // little-endian UInt32 values for on/off flag, idle time before the first probe, and
            // interval between probes. Each Write must emit exactly 4 bytes, so the two constants
            // have to stay 32-bit unsigned values for the layout to hold.
            BinaryWriter bw = new BinaryWriter(new MemoryStream(inValue, 0, 12));
            bw.Write(Convert.ToUInt32(1));                                     // SOL_KEEP_ALIVE_ACTIVATE
            bw.Write(ChannelConstants.KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC);       // Logical activity timeout in msec, UInt32
            bw.Write(ChannelConstants.KEEP_ALIVE_INTERVAL_MSEC);               // Time in msec between retransmits, UInt32

            // Allocate a new socket 
            _ChannelSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);  // Used by managed channel class

            if (Debugger.IsAttached)
            {
                // Keep-alive socket option produces lot of debug noise when single stepping in VS.  Disable it so that
                // it doesn't make debugging harder.
                _ChannelSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, false);    // Used with raw socket class
            }
            else
            {
                _ChannelSocket.IOControl(IOControlCode.KeepAliveValues, inValue, null);    // Used with raw socket class
            }

            // Do not linger on close
            _ChannelSocket.LingerState = new LingerOption(false, 1);

            _ChannelSocket.SendBufferSize = _SocketTXBufferSizeBytes;
            _ChannelSocket.ReceiveBufferSize = _SocketRXBufferSizeBytes;

            // Set socket non-blocking so that connect does not hang
            _ChannelSocket.Blocking = false;

            // Fire events to indicate that connection attempt is now in progress
            OnPreChannelConnect();
            _ChannelState = State.CONNECTING;

            // Begin non-blocking connection attempt.  If things fail immediately here, then
            // we did not setup non-blocking behavior correctly, or there is a network error.
            try
            {
                // On a non-blocking socket, Connect normally throws a SocketException
                // (would-block) while the handshake is still in progress. That exception is the
                // success path here: the attempt then continues in CONNECTING state and is polled
                // by ProcessConnecting.
                _ChannelSocket.Connect(message.IPAddress, message.PortNumber);
            }
            catch (Exception exceptionInstance)
            {
                // A SocketException indicates that the connection is starting in non-blocking mode as we expect
                // (flags we will be monitoring will indicate connection in progress)
                if (exceptionInstance is SocketException)
                {
                    // Start timing the attempt only once it is known to be in flight.
                    // ProcessConnecting measures the connect timeout from this restart.
                    _ConnectTimeoutMsec = message.ConnectTimeoutMsec;
                    _ChannelConnectStopwatch.Restart();
                    _ChannelStatus.SetConnecting(message.PortNumber, ChannelConstants.CONNECT_WARNING_MSEC);
                    FirePortStateEvent(ChannelStateType.CONNECTING);
                    return;
                }
                else
                {
                    // Some other error occurred causing us to be unable to initiate the connection
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_CONNECT, exceptionInstance);
                    _ChannelScopeGroup.ConnectError.PulseHigh(1);
                    ShutdownConnection(ChannelStateType.CONNECTING_FAILED, errorInstance);
                    return;
                }
            }

            // Connect returned without the expected non-blocking exception
            RuntimeError blockingErrorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_CONNECT,
                  "non-blocking mode exception not detected");
            _ChannelScopeGroup.ConnectError.PulseHigh(3);
            ShutdownConnection(ChannelStateType.CONNECTING_FAILED, blockingErrorInstance);
        }

        /// <summary>
        /// Process connecting stream
        /// </summary>
        private void ProcessConnecting()
        {
            // .NET checks instant state so that we do not have to poll.  However, .NET does not provide a reliable
            // indication of connection state until after one tries to send or receive data on the socket, so we need
            // to check the wrapped reference socket handle as well. 
            try
            {
                // A zero-length send pushes the socket to report its real state. A SocketException
                // here is the normal in-progress result and is ignored. Any other exception type
                // ends the attempt.
                _ChannelSocket.Send(_ChannelDummySendBuffer, 0, 0, SocketFlags.None);
                // Mono returns from a zero-length Send without touching Connected; there a write
                // poll is what marks the finished non-blocking connect as connected.
                _ChannelSocket.Poll(0, SelectMode.SelectWrite);
            }
            catch (Exception exceptionInstance)
            {
                // We expect an exception due to non-blocking connection in progress
                if (!(exceptionInstance is SocketException))
                {
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_CONNECT, exceptionInstance);
                    _ChannelScopeGroup.ConnectError.PulseHigh(2);
                    // ConnectActive is cleared here because ShutdownConnection only resets the TX,
                    // RX and Connected scope signals.
                    _ChannelScopeGroup.ConnectActive.State = false;
                    ShutdownConnection(ChannelStateType.CONNECTING_FAILED, errorInstance);
                    return;
                }
            }

            // Detect successful connection
            if (_ChannelSocket.Connected)
            {
                // Connection succeeded
                _ConnectTimeoutMsec = 0;
                _ChannelConnectStopwatch.Stop();

                _ChannelStatus.SetConnected();

                // The state changes before the callbacks, so OnPostChannelConnect and the event
                // listeners observe CONNECTED.
                _ChannelState = State.CONNECTED;
                _ChannelScopeGroup.Connected.State = true;

                OnPostChannelConnect();
                FirePortStateEvent(ChannelStateType.CONNECTED);
                _ChannelScopeGroup.ConnectActive.State = false;
            }
            else if (_ChannelConnectStopwatch.ElapsedMilliseconds >= _ConnectTimeoutMsec)
            {
                // Detect and service connection timeout - note that this value can never be zero, so any elapsed time
                // value that equals or exceeds the defined timeout will have occurred
                RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_TIMEOUT,
                      "Connection attempt timed out");
                _ChannelScopeGroup.ConnectTimeout.PulseHigh(1);
                _ChannelScopeGroup.ConnectActive.State = false;
                ShutdownConnection(ChannelStateType.CONNECTING_FAILED, errorInstance);
            }
        }

        /// <summary>
        /// Process disconnect request - this may come inbound from clients, or may have
        /// been locally inserted by the background thread while servicing various error conditions (such as timeout)
        /// </summary>
        /// <param name="message"></param>
        private void ProcessMessageChannelDisconnect(ChannelDisconnectMessage message)
        {
            // Runs even when already disconnected, so a blocked caller is always released.
            ShutdownConnection(ChannelStateType.DISCONNECTED, null);

            if (message.BlockingResetEvent != null)
                message.BlockingResetEvent.Set();
        }
 
        /// <summary>
        /// Process abort connection request - this may come inbound from clients, but
        /// is primarily inserted by the background thread while servicing various error conditions (such as timeout)
        /// </summary>
        /// <param name="message"></param>
        private void ProcessMessageAbortConnection(ChannelAbortConnectionMessage message)
        {
            ShutdownConnection(message.FinalChannelState, message.RuntimeError);
        }

        /// <summary>
        /// Start sending channel data
        /// </summary>
        /// <param name="message"></param>
        private void ProcessMessageStartSendingData(ChannelStartSendingDataMessage message)
        {
            // No operation if not connected
            if (_ChannelState != State.CONNECTED)
                return;

            // Should not have two send operations active at once
            if (IsSending)
                return;

            // Check for existing connection in case we've lost it
            if (!ValidateExistingConnection())
                return;

            _ChannelScopeGroup.TXState.State = true;

            _ChannelTXBuffer = message.TXBuffer;
            _ChannelTXBufferOffset = message.TXBufferOffset;
            _ChannelTXTotalBytes = message.TXTotalBytes;
            _ChannelTXSentBytes = 0;
            _ChannelTXPreviousSentBytes = 0;
            _ChannelTXTimeoutMsec = message.TXTimeoutMsec;
            _ChannelTXIsOverlapped = message.IsOverlapped;

            _ChannelTXStopwatch.Restart();

            // Update status based on type of send
            if (_ChannelTXIsOverlapped)
            {
                _ChannelStatus.SetOverlappedTXStarted(message.TXTotalBytes);
            }
            else
            {
                _ChannelStatus.SetTXStarted(message.TXTotalBytes, ChannelConstants.TRANSMIT_WARNING_MSEC);
            }

            // Immediately begin send operation.
            ContinueSendingData();
        }

        /// <summary>
        /// Continue a presently active send operation as background thread cycles.
        /// </summary>
        private bool ContinueSendingData()
        {
            int bytesToSend = 0;
            int bytesSent = 0;

            // Don't try sending if not in sending mode (avoids exception)
            if (!IsSending)
                return true;

            // Remaining bytes. The send resumes at offset + sent, so a partial Send continues
            // where the previous one stopped.
            bytesToSend = _ChannelTXTotalBytes - _ChannelTXSentBytes;

            try
            {
                bytesSent = _ChannelSocket.Send(_ChannelTXBuffer, _ChannelTXBufferOffset + _ChannelTXSentBytes,
                      bytesToSend, SocketFlags.None);
            }
            catch (Exception exceptionInstance)
            {
                RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_SEND, exceptionInstance);
                _ChannelScopeGroup.TXError.PulseHigh(1);
                ShutdownConnection(ChannelStateType.CONNECTION_LOST, errorInstance);
                return false;
            }

            // Perform a section where we send actual data to get back more real-time view of TX thread
            if (bytesSent > 0)
                _ChannelScopeGroup.TXActive.State = true;

            // Start the inter-packet stopwatch if this is the FIRST data that was sent
            if (_ChannelTXPreviousSentBytes > 0 && bytesSent == 0)
                _ChannelTXStopwatch.Restart();

            _ChannelTXPreviousSentBytes = bytesSent;

            _ChannelTXSentBytes += bytesSent;

            // Check transmit for completion
            if (_ChannelTXSentBytes >= _ChannelTXTotalBytes)
            {
                // Normal transmit completion - notify status receiver that transmit completed
                if (_ChannelTXIsOverlapped)
                {
                    _ChannelStatus.SetOverlappedTXCompleted();
                }
                else
                {
                    _ChannelStatus.SetTXCompleted();
                }

                // Notify derived classes of transmit completion
                _ChannelScopeGroup.TXCallBack.State = true;
                OnSendCompleted(_ChannelTXSentBytes);
                _ChannelScopeGroup.TXCallBack.State = false;

                // Clear current transmit parameters
                _ChannelTXBuffer = null;
                _ChannelTXBufferOffset = 0;
                _ChannelTXTotalBytes = 0;
                _ChannelTXSentBytes = 0;
                _ChannelTXPreviousSentBytes = 0;
                _ChannelTXTimeoutMsec = 0;
                _ChannelTXIsOverlapped = false;

                // Update scope reporting
                _ChannelScopeGroup.TXActive.State = false;
                _ChannelScopeGroup.TXState.State = false;
            }
            else if (_ChannelTXTimeoutMsec > 0 && _ChannelTXStopwatch.ElapsedMilliseconds > (_ChannelTXTimeoutMsec))
            {
                // Detect transmit error resulting from timeout
                RuntimeError errorInstance = null;

                // Picks the error code by whether any byte left the socket at all, so callers can
                // tell a partial send from no data sent.
                if (_ChannelTXSentBytes > 0)
                {
                    errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_TRANSMIT_TIMED_OUT_PARTIAL_DATA, "Send timeout detected");
                }
                else
                {
                    errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_TRANSMIT_TIMED_OUT_NO_DATA, "Send timeout detected");
                }

                // This scope pulse is only driven when a TX timeout was enabled
                _ChannelScopeGroup.TXTimeout.PulseHigh(1);
                ShutdownConnection(ChannelStateType.CONNECTION_LOST, errorInstance);
            }

            // Perform a section where we send actual data to get back more real-time view of TX thread
            if (bytesSent > 0)
                _ChannelScopeGroup.TXActive.State = false;

            return true;
        }

        /// <summary>
        /// Start to receive (more) data from the data stream
        /// </summary>
        /// <param name="message"></param>
        private void ProcessMessageStartReceivingData(ChannelStartReceivingDataMessage message)
        {
            // No operation if not connected
            if (_ChannelState != State.CONNECTED)
                return;

            // Check for existing connection in case we've lost it
            if (!ValidateExistingConnection())
                return;

            // Should not have two receive operations active at once
            if (IsReceiving)
                return;

            _ChannelScopeGroup.RXState.State = true;

            _ChannelRXBuffer = message.RXBuffer;
            _ChannelRXBufferMaxLength = message.RXBufferMaxLength;
            _ChannelRXBufferOffset = message.RXBufferOffset;
            _ChannelRXRequiredBytes = message.RXRequiredBytes;
            _ChannelRXReceivedBytes = 0;
            _ChannelRXPreviousReceivedBytes = 0;
            _ChannelRXInitialTimeoutMsec = message.RXInitialTimeoutMsec;
            _ChannelRXFinalTimeoutMsec = message.RXFinalTimeoutMsec;

            // The initial receive timeout is measured from this restart.
            _ChannelRXStopwatch.Restart();

            if (_ChannelRXRequiredBytes > 0)
            {
                // Receiving known number of bytes (or timeout specified)
                if (_ChannelRXInitialTimeoutMsec > 0)
                {
                    _ChannelStatus.SetKnownRXStarted(_ChannelRXRequiredBytes, ChannelConstants.RECEIVE_WARNING_MSEC);
                }
                else
                {
                    _ChannelStatus.SetKnownRXStarted(_ChannelRXRequiredBytes, 0);
                }
            }
            else
            {
                // Receiving unknown number of btyes (completion is determined by timeouts detected while waiting for data)
                if (_ChannelRXInitialTimeoutMsec > 0)
                {
                    _ChannelStatus.SetUnknownRXStarted(ChannelConstants.RECEIVE_WARNING_MSEC);
                }
                else
                {
                    // WARNING: In this mode we don't actually know whether the transaction is really valid or not
                    _ChannelStatus.SetUnknownRXStarted(0);
                }
            }

            // Initiate receive
            ContinueReceivingData();
        }

        /// <summary>
        /// Continue a presently active receive operation as background thread cycles.
        /// </summary>
        private bool ContinueReceivingData()
        {
            int bytesAvailable = 0;
            int bytesReceived = 0;
            int bytesToReceive = 0;

            // Don't try receiving if we're not in receive mode (avoids exception)
            if (!IsReceiving)
                return true;

            // Poll receive buffer to get number of bytes in receive buffer ready to be received
            try
            {
                // Available can throw once the socket has failed. That is treated as a lost
                // connection rather than being retried.
                bytesAvailable = _ChannelSocket.Available;
            }
            catch (Exception exceptionInstance)
            {
                RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_RECEIVE, exceptionInstance);
                _ChannelScopeGroup.RXError.PulseHigh(1);
                ShutdownConnection(ChannelStateType.CONNECTION_LOST, errorInstance);
                return false;
            }

            // If there is nothing to receive, check the receive timeouts and then just cycle
            if (bytesAvailable <= 0)
                return CheckReceiveTimeouts();

            // Actually do work here...
            _ChannelScopeGroup.RXActive.State = true;

            // Compute maximum number of bytes that we would be willing to accept for this iteration
            if (_ChannelRXRequiredBytes > 0)
            {
                // For a bounded receive, accept no more than the bytes still owed. For an
                // unbounded receive (required == -1), take everything available that fits in the buffer.
                bytesToReceive = _ChannelRXRequiredBytes - _ChannelRXReceivedBytes;
            }
            else
            {
                bytesToReceive = Math.Min(bytesAvailable, _ChannelRXBuffer.Length - _ChannelRXBufferOffset - _ChannelRXReceivedBytes);
            }

            // This step is very important as it durably defends against some pathlogical logic conditions
            // that can result from fragmentation of the receive buffer
            if (bytesAvailable > bytesToReceive)
                bytesAvailable = bytesToReceive;

            try
            {
                bytesReceived = _ChannelSocket.Receive(_ChannelRXBuffer, _ChannelRXBufferOffset + _ChannelRXReceivedBytes, bytesAvailable, SocketFlags.None);
            }
            catch (Exception exceptionInstance)
            {
                RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_RECEIVE, exceptionInstance);
                _ChannelScopeGroup.RXError.PulseHigh(2);
                ShutdownConnection(ChannelStateType.CONNECTION_LOST, errorInstance);
                return false;
            }

            // Status is updated on every receive attempt, including ones that returned zero bytes.
            _ChannelStatus.SetRXBytesReceived(bytesReceived, ChannelConstants.RECEIVE_WARNING_MSEC);

            // If we received data this iteration, enable stop watch
            if (bytesReceived > 0)
            {
                // Any received data restarts the timer, so the final timeout measures silence
                // since the last byte, not total duration.
                _ChannelRXStopwatch.Restart();
            }
            else
            {
                // Start the inter-packet stopwatch if this is the FIRST data that was received
                if (_ChannelRXPreviousReceivedBytes > 0)
                    _ChannelRXStopwatch.Restart();

                if (!CheckReceiveTimeouts())
                    return false;
            }

            _ChannelRXPreviousReceivedBytes = bytesReceived;

            _ChannelRXReceivedBytes += bytesReceived;

            // Check for special unbinded receive operation, which gets special completion detection logic
            if (_ChannelRXRequiredBytes == -1)
            {
                // Notify derived classes of receive data - specifying that this is an unbounded receive
                UnboundReceiveAction receiveActionCode;
                _ChannelScopeGroup.RXCallBack.State = true;
                OnReceiveUnbounded(_ChannelRXReceivedBytes, out receiveActionCode);
                _ChannelScopeGroup.RXCallBack.State = false;

                // RECEIVE_CONTINUE leaves all RX state in place, so the receive stays active and
                // keeps accumulating at the same buffer offset.
                if (receiveActionCode == UnboundReceiveAction.RECEIVE_CONTINUE)
                {
                    // Do nothing - just keep receiving until something forces a change - this case intentionally allows
                    // the default case for an unbounded receive to simply be to keep on cycling
                }
                else if (receiveActionCode == UnboundReceiveAction.RECEIVE_COMPLETED)
                {
                    // Receive completed normally
                    _ChannelRXBuffer = null;
                    _ChannelRXBufferMaxLength = 0;
                    _ChannelRXBufferOffset = 0;
                    _ChannelRXRequiredBytes = 0;
                    _ChannelRXReceivedBytes = 0;
                    _ChannelRXPreviousReceivedBytes = 0;
                    _ChannelRXInitialTimeoutMsec = 0;
                    _ChannelRXFinalTimeoutMsec = 0;

                    _ChannelStatus.SetRXCompleted();

                    _ChannelScopeGroup.RXState.State = false;
                }
                else
                {
                    // This case should not occur
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation,
                       ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_UNKNOWN_STATE,
                       "Unsupported receive action response code");
                    _ChannelScopeGroup.RXError.PulseHigh(4);
                    ShutdownConnection(ChannelStateType.CONNECTION_ABORTED, errorInstance);
                    return false;
                }
            }
            else
            {
                // Detect normal receive operation
                if (_ChannelRXReceivedBytes >= _ChannelRXRequiredBytes)
                {
                    // Notify derived subclasses of receive completion
                    _ChannelScopeGroup.RXCallBack.State = true;
                    OnReceiveCompleted(_ChannelRXReceivedBytes);
                    _ChannelScopeGroup.RXCallBack.State = false;

                    // Reset receive parameters
                    _ChannelRXBuffer = null;
                    _ChannelRXBufferMaxLength = 0;
                    _ChannelRXBufferOffset = 0;
                    _ChannelRXRequiredBytes = 0;
                    _ChannelRXReceivedBytes = 0;
                    _ChannelRXPreviousReceivedBytes = 0;
                    _ChannelRXInitialTimeoutMsec = 0;
                    _ChannelRXFinalTimeoutMsec = 0;

                    _ChannelStatus.SetRXCompleted();
                    _ChannelScopeGroup.RXState.State = false;
                }
            }

            // Ends the RXActive section raised once data was seen. It is reached only on paths
            // that did not shut down the connection.
            _ChannelScopeGroup.RXActive.State = false;

            return true;
        }

        /// <summary>
        /// Shuts the connection down as lost once a receive timeout has passed: the final timeout
        /// after some data has arrived, else the initial one. Returns false when it did.
        /// </summary>
        private bool CheckReceiveTimeouts()
        {
            // If data was already received, then process the final timeout
            if (_ChannelRXReceivedBytes > 0)
            {
                // NOTE: Crude detection - if no new bytes received
                // Check cumulative stopwatch to see if timeout reached 
                if (_ChannelRXFinalTimeoutMsec > 0 &&
                    _ChannelRXStopwatch.ElapsedMilliseconds > (_ChannelRXFinalTimeoutMsec))
                {
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation,
                          ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_PARTIAL_DATA,
                          "Receive timeout detected (partial data received)");
                    _ChannelScopeGroup.RXTimeout.PulseHigh(1);
                    ShutdownConnection(ChannelStateType.CONNECTION_LOST, errorInstance);
                    return false;
                }
            }
            else
            {
                // Crude detection - if no receiption has started in expected time, the abort
                if (_ChannelRXInitialTimeoutMsec > 0 &&
                    _ChannelRXStopwatch.ElapsedMilliseconds > (_ChannelRXInitialTimeoutMsec))
                {
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation,
                          ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_NO_DATA,
                          "Receive timeout detected (no data received)");
                    _ChannelScopeGroup.RXTimeout.PulseHigh(2);
                    ShutdownConnection(ChannelStateType.CONNECTION_LOST, errorInstance);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Special helper method that encapsulates priority-based timeout selection algorithm
        /// </summary>
        /// <returns></returns>
        private int ComputeNextMessageTimeout()
        {
            // If we're in connecting state, we need to poll instantaneous connection state so that we
            // can detect when a timeout has occurred
            if (_ChannelState == State.CONNECTING)
                return CHANNEL_CONNECTING_MESSAGE_PEND_TIMEOUT_MSEC;

            // If we're connected, then priority is (1) pend indefinitely if we have nothing active, (2) pend based on timeout
            //  if we have something active
            if (_ChannelState == State.CONNECTED)
            {
                // Receive takes priority over send when both are active, so a concurrent send is
                // polled at the receive rate.
                if (IsReceiving)
                {
                    // Once data has started arriving, the completion poll interval applies; before
                    // that, the detection interval.
                    if (_ChannelRXReceivedBytes > 0)
                    {
                        return _RXCompletionPollTimeoutMsec;
                    }
                    else
                    {
                        return _RXDetectionPollTimeoutMsec;
                    }
                }
                else if (IsSending)
                {
                    return _TXCompletionPollTimeoutMsec;
                }
                else
                {
                    return CHANNEL_IDLE_MESSAGE_PEND_TIMEOUT_MSEC;
                }
            }
            else
            {
                // Priority here is to deplete any presently queued messages before event starts pending indefinitely
                // so that we can avoid some potential race conditions when shutting down.  Because our pend takes place
                // on the managed Auto-Reset Event, the shutdown is the safest to provide expeditious and accurate shutdown
                // of the channel.
                if (_ChannelMessages.IsEmpty)
                {
                    return (CHANNEL_INDEFINITE_MESSAGE_PEND_TIMEOUT_MSEC);
                }
                else
                {
                    return CHANNEL_DEQUEUE_RETRY_MESSAGE_PEND_TIMEOUT;
                }
            }
        }

        /// <summary>
        /// Thread body for stream reads and writes
        /// </summary>
        private void ThreadBody()
        {
            using (new ScopeSentinel(_ChannelScopeGroup.ThreadBody, true))
            {
                BaseChannelMessage messageInstance;
                bool exitFlag = false;

                while (!exitFlag)
                {
                    // Determine what the next pend timeout should be based upon internal priorities
                    int pendingTimeout = ComputeNextMessageTimeout();

                    // Pend 
                    _ChannelEvent.WaitOne(pendingTimeout);

                    // Check for removal of posted messages if we had any
                    if (!_ChannelMessages.IsEmpty)
                    {
                        while (_ChannelMessages.TryDequeue(out messageInstance))
                        {
                            // The break abandons any messages still queued behind StopThread, and
                            // the loop then exits.
                            if (messageInstance is StopThreadMessage)
                            {
                                // This message can only be inserted via the StopThread method.  The connection
                                // is shut down and the thread falls through to a normal exit.
                                ShutdownConnection(ChannelStateType.DISCONNECTED, null);
                                exitFlag = true;
                                break;
                            }
                            else if (messageInstance is ChannelConnectMessage)
                            {
                                ProcessMessageChannelConnect(messageInstance as ChannelConnectMessage);
                            }
                            else if (messageInstance is ChannelDisconnectMessage)
                            {
                                ProcessMessageChannelDisconnect(messageInstance as ChannelDisconnectMessage);
                            }
                            else if (messageInstance is ChannelAbortConnectionMessage)
                            {
                                ProcessMessageAbortConnection(messageInstance as ChannelAbortConnectionMessage);
                            }
                            else if (messageInstance is ChannelStartSendingDataMessage)
                            {
                                ProcessMessageStartSendingData(messageInstance as ChannelStartSendingDataMessage);
                            }
                            else if (messageInstance is ChannelStartReceivingDataMessage)
                            {
                                ProcessMessageStartReceivingData(messageInstance as ChannelStartReceivingDataMessage);
                            }
                        }
                    }
                    else
                    {
                        // No messages to process - we are either timing out our event wait
                        // to poll the connection state, or servicing the results of an overlapped data operation

                        // Are we presently attempting to open a socket connection asynchronously?
                        if (_ChannelState == State.CONNECTING)
                        {
                            // Process that active connection
                            ProcessConnecting();
                        }
                        else
                        {
                            // Are we presently connected?
                            if (_ChannelState == State.CONNECTED)
                            {
                                // Check to see if the existing connection has died
                                if (ValidateExistingConnection())
                                {
                                    // IsConnected is re-checked because ContinueSendingData may
                                    // have shut the connection down, and the receive step must not
                                    // then touch a null socket.
                                    if (IsConnected && IsSending)
                                    {
                                        // Send data active - poll status to make progress on send operation
                                        ContinueSendingData();
                                    }

                                    if (IsConnected && IsReceiving)
                                    {
                                        // Receive data active - poll status to make progress on receive operation
                                        ContinueReceivingData();
                                    }
                                }
                            }
                        }// Connecting or Connected
                    }// Process messages or polling
                }// Loop until exit requested

                // Clear reference to marker that indicates that we're still executing
                _ChannelThread = null;

            }// Scope of exclusively locked thread body
        }

        /// <summary>
        /// Post the response NACK to the final channel status
        /// 
        /// NOTE: This method is called from BACKGROUND thread of derived class
        /// </summary>
        protected void RegisterResponseNACK()
        {
            _ChannelStatus.SetNACK();
        }

        /// <summary>
        /// PUBLIC API: Constructor used for all types of streams
        /// </summary>
        /// <param name="channelName"></param>
        /// <param name="errorLocation"></param>
        /// <param name="channelScopeGroup"></param>
        /// <param name="socketTXBufferSizeBytes"></param>
        /// <param name="socketRXBufferSizeBytes"></param>
        /// <param name="txCompletionPollTimeoutMsec"></param>
        /// <param name="rxDetectionPollTimeoutMsec"></param>
        /// <param name="rxCompletionPollTimeoutMsec"></param>
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        protected BaseChannel(string channelName, ErrorLocationType errorLocation, BaseChannelScopeEntries channelScopeGroup,
            int socketTXBufferSizeBytes, int socketRXBufferSizeBytes, 
            int txCompletionPollTimeoutMsec, int rxDetectionPollTimeoutMsec, int rxCompletionPollTimeoutMsec)
        {
            // The status object is created here and exposed through ChannelStatus, and it is
            // shared with other threads for reading.
            _ChannelStatus = new ChannelStatus(channelName, channelScopeGroup.ChannelStatusUpdate);
            _ErrorLocation = errorLocation;
            _ChannelScopeGroup = channelScopeGroup;
            _SocketTXBufferSizeBytes = socketTXBufferSizeBytes;
            _SocketRXBufferSizeBytes = socketRXBufferSizeBytes;
            _TXCompletionPollTimeoutMsec = txCompletionPollTimeoutMsec;
            _RXDetectionPollTimeoutMsec = rxDetectionPollTimeoutMsec;
            _RXCompletionPollTimeoutMsec = rxCompletionPollTimeoutMsec;
        }

        /// <summary>
        /// Method invoked from current thread to PUBLISH INTENTION, to start execution of new
        /// background data handling thread.
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        /// </summary>
        public void StartThread()
        {
            // Guarded so that repeated calls do not start a second worker on the same queue and
            // socket.
            if (_ChannelThread == null)
            {
                // Create instance of background thread
                _ChannelThread = new Thread(() => ThreadBody());

                // Name thread after channel to make it easiest to associate during debug
                _ChannelThread.Name = _ChannelStatus.ChannelName;

                // Immediately kickoff background job processing thread
                _ChannelThread.Start();
            }
        }

        /// <summary>
        /// Method invoked from current thread to signal background thread that it should stop.
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        /// </summary>
        public void StopThread()
        {
            // Thread must currently be running
            if (_ChannelThread != null && _ChannelThread.IsAlive)
            {
                _ChannelMessages.Enqueue(new StopThreadMessage());
                _ChannelEvent.Set();
            }
        }

        /// <summary>
        /// PUBLIC API: Schedule connection of new socket channel
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="portNumber"></param>
        /// <param name="connectTimeoutMsec"></param>
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        public void OpenConnection(string ipAddress, int portNumber, int connectTimeoutMsec)
        {
            // Background processing thread must be running
            if (!_ChannelThread.IsAlive)
            {
                throw (new Exception("Attempt to OpenConnection when thread not running"));
            }

            _ChannelMessages.Enqueue(new ChannelConnectMessage(ipAddress, portNumber, connectTimeoutMsec));
            _ChannelEvent.Set();
        }

        /// <summary>
        /// PUBLIC API: Schedule shut down of the socket channel
        /// </summary>
        /// <param name="blockUntilClosed"></param>
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        public void CloseConnection(bool blockUntilClosed)
        {
            // Background processing thread must be running
            if (!_ChannelThread.IsAlive)
            {
                throw (new Exception("Attempt to CloseConnection when thread not running"));
            }

            // Note that we do not want the caller to block when this method is called from the background thread,
            // since doing so can cause a deadlock condition when called from the disconnection event handlers.
            if (blockUntilClosed && Thread.CurrentThread != this._ChannelThread)  // must not block from background
            {
                // Enqueue new message with closed event object that closes event object once completed.  This has to
                // be created on the fly because we do not know in advance how many outstanding closes might be active.
                ManualResetEvent closedEvent = new ManualResetEvent(false);
                _ChannelMessages.Enqueue(new ChannelDisconnectMessage(closedEvent));
                _ChannelEvent.Set();

                // Wait for closed event to be set, for at most ten seconds
                closedEvent.WaitOne(10000);
            }
            else
            {
                _ChannelMessages.Enqueue(new ChannelDisconnectMessage(null));
                _ChannelEvent.Set();
            }
        }

        /// <summary>
        /// PUBLIC API: Schedule shut down of an existing connection that cannot go through graceful closure process
        /// </summary>
        /// <param name="runtimeError"></param>
        /// <param name="finalChannelState"></param>
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        public void AbortConnection(ChannelStateType finalChannelState, RuntimeError runtimeError)
        {
            // Background processing thread must be running
            if (!_ChannelThread.IsAlive)
            {
                // The text reads "CloseConnection" although the method is AbortConnection.
                throw (new Exception("Attempt to CloseConnection when thread not running"));
            }
            _ChannelMessages.Enqueue(new ChannelAbortConnectionMessage(finalChannelState, runtimeError));
            _ChannelEvent.Set();
        }

        /// <summary>
        /// PUBLIC API: Schedule write of bytes to socket channel (blocking or overlapped)
        /// </summary>
        /// <param name="txBuffer"></param>
        /// <param name="txBufferOffset"></param>
        /// <param name="txTotalBytes"></param>
        /// <param name="txTimeoutMsec"></param>
        /// <param name="isOverlapped"></param>
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        public void StartSendingData(byte[] txBuffer, int txBufferOffset, int txTotalBytes, int txTimeoutMsec, bool isOverlapped)
        {
            // Background processing thread must be running
            if (!_ChannelThread.IsAlive)
            {
                throw (new Exception("Attempt to StartSendingData when thread not running"));
            }

            // The caller's buffer is passed by reference and read later on the worker thread. It
            // must stay unchanged until OnSendCompleted.
            _ChannelMessages.Enqueue(new ChannelStartSendingDataMessage(txBuffer, txBufferOffset, txTotalBytes, txTimeoutMsec, isOverlapped));
            _ChannelEvent.Set();
        }

        /// <summary>
        /// PUBLIC API: Schedule receive of bytes to socket channel (blocking or overlapped)
        /// </summary>
        /// <param name="rxBuffer"></param>
        /// <param name="rxBufferMaxLength"></param>
        /// <param name="rxBufferOffset"></param>
        /// <param name="rxByteCount"></param>
        /// <param name="rxInitialTimeoutMsec"></param>
        /// <param name="rxFinalTimeoutMsec"></param>
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        public void StartReceivingData(byte[] rxBuffer, int rxBufferMaxLength, int rxBufferOffset, int rxByteCount, int rxInitialTimeoutMsec, int rxFinalTimeoutMsec)
        {
            // Background processing thread must be running
            if (!_ChannelThread.IsAlive)
            {
                throw (new Exception("Attempt to StartReceivingData when thread not running"));
            }

            // The rxByteCount value becomes the required count: -1 requests an unbounded receive,
            // and a positive value requests an exact count. The buffer is written later from the
            // worker thread.
            _ChannelMessages.Enqueue(new ChannelStartReceivingDataMessage(rxBuffer, rxBufferMaxLength, rxBufferOffset, rxByteCount, rxInitialTimeoutMsec, rxFinalTimeoutMsec));
            _ChannelEvent.Set();
        }

        /// <summary>
        /// Test method to check connection state
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return (_ChannelState == State.CONNECTED);
            }
        }

        /// <summary>
        /// Test method to check send state
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        /// </summary>
        public bool IsSending
        {
            get
            {
                // NOTE: This check not perfect - but cheap filter since _ChannelState not a exclusively locked read
                if (_ChannelTXBuffer != null && (_ChannelTXSentBytes < _ChannelTXTotalBytes))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Test method to check receive state
        /// 
        /// NOTE: This method is called from FOREGROUND thread of derived class
        /// </summary>
        public bool IsReceiving
        {
            get
            {
                // NOTE: This check not perfect - but cheap filter since _ChannelState not an exclusively locked read
                if (_ChannelRXBuffer != null)
                {
                    // An unbounded receive counts as active until the derived class returns
                    // RECEIVE_COMPLETED, no matter how many bytes have arrived.
                    if (_ChannelRXRequiredBytes == -1)
                    {
                        return true;
                    }
                    else if (_ChannelRXReceivedBytes < _ChannelRXRequiredBytes)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Property getter for channel status reference
        /// </summary>
        public ChannelStatus ChannelStatus
        {
           get {return _ChannelStatus;}
        }
    }
}
