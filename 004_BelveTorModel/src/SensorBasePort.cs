using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;
using BelveTor.Networking;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace BelveTor.Model
{
    /// <summary>
    /// Base class for derived classes that provide services related to the ROXY network interface backbone protocol over a TCP/IP
    /// connection to a powered sensor.  This base class manages the connection aspects of the underlying socket and provides the
    /// essential services derived classes need to implement their specialized functions.
    ///
    /// This base class provides a set of functions for derived classes.  The derived classes are to be called by some controlling
    /// entity.
    /// </summary>
    public abstract class SensorBasePort : INotifyPropertyChanged
    {
        #region Delegates

        /// <summary>
        /// Hooks called around the connection life cycle. Derived ports reset or start their own
        /// state here.
        /// </summary>
        protected abstract void OnPreConnect();
        protected abstract void OnChannelConnected();
        protected abstract void OnPreDisconnect();
        protected abstract void OnPostDisconnect();

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ChannelStateEventArgs> PortStateEvent;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed on another thread cannot
        /// turn it null between the check and the call.
        /// </summary>
        protected void FirePortStateEvent(ChannelStateType eventType)
        {
            var portStateEvents = PortStateEvent;
            if (portStateEvents != null)
            {
                using (new ScopeSentinel(_BaseScopeChannels.EventPortState, true))
                {
                    portStateEvents(this, new ChannelStateEventArgs(eventType));
                }
            }
        }

        #endregion

        #region Fields

        private readonly int _SocketTXBufferSizeBytes;
        private readonly int _SocketRXBufferSizeBytes;

        protected readonly ChannelStatus _ChannelStatus;
        protected readonly ErrorLocationType _ErrorLocation;
        protected readonly BasePortChannels _BaseScopeChannels;

        protected Socket _Socket;
        protected IPEndPoint _RemoteEndPoint;
        protected bool _Disconnecting;

        protected System.Timers.Timer _ConnectTimeoutTimer = new System.Timers.Timer();
        protected System.Timers.Timer _VerifyConnectionTimer = new System.Timers.Timer();

        #endregion

        #region Construction And Destruction

        protected SensorBasePort(string channelName, ErrorLocationType errorLocation, BasePortChannels basePortScopeChannels, int socketTXBufferSizeBytes, int socketRXBufferSizeBytes)
        {
            _ChannelStatus = new ChannelStatus(channelName, basePortScopeChannels.ChannelStatusUpdate);
            _ErrorLocation = errorLocation;
            _BaseScopeChannels = basePortScopeChannels;

            _SocketTXBufferSizeBytes = socketTXBufferSizeBytes;
            _SocketRXBufferSizeBytes = socketRXBufferSizeBytes;

            _ConnectTimeoutTimer.AutoReset = false;
            _ConnectTimeoutTimer.Interval = ChannelConstants.CONNECT_TIMED_OUT_MSEC;
            _ConnectTimeoutTimer.Enabled = false;
            _ConnectTimeoutTimer.Elapsed += new ElapsedEventHandler(OnConnectTimeoutTimerElapsed);

            _VerifyConnectionTimer.AutoReset = false;
            _VerifyConnectionTimer.Interval = ChannelConstants.VERIFY_CONNECTION_INTERVAL_MSEC;
            _VerifyConnectionTimer.Enabled = false;
            _VerifyConnectionTimer.Elapsed += new ElapsedEventHandler(OnVerifyConnectionTimerElapsed);
        }
        #endregion

        #region Member Functions

        /// <summary>
        /// Returns true once the asynchronous connect has started, not when it succeeds. The
        /// outcome is reported later through PortStateEvent, from the callback or the timeout.
        /// </summary>
        public bool Connect(IPv4Address ipAddress, Int32 port)
        {
            using (new ScopeSentinel(_BaseScopeChannels.ConnectBegin, true))
            {
                // Create the raw socket KeepAlive options buffer.
                byte[] keepAliveValues = new byte[sizeof(UInt32) * 3];
                BinaryWriter keepAliveBinaryWriter = new BinaryWriter(new MemoryStream(keepAliveValues, 0, sizeof(UInt32) * 3));
                _RemoteEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress.Text), port);
                _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                keepAliveBinaryWriter.Write(Convert.ToUInt32(true));                                // Turn keep alive on
                keepAliveBinaryWriter.Write(ChannelConstants.KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC);       // Specify the amount of idle time before sending the keepalives
                keepAliveBinaryWriter.Write(ChannelConstants.KEEP_ALIVE_INTERVAL_MSEC);          // Specify the retry interval.

                // With a debugger attached, keep-alive is turned off, likely so that stopping at
                // breakpoints does not let probes fail and drop the link.
                if (Debugger.IsAttached)
                {
                    _Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, false);
                }
                else
                {
                    _Socket.IOControl(IOControlCode.KeepAliveValues, keepAliveValues, null);
                }

                _Socket.SendBufferSize = _SocketTXBufferSizeBytes;
                _Socket.ReceiveBufferSize = _SocketRXBufferSizeBytes;

                _Disconnecting = false;
                _VerifyConnectionTimer.Enabled = false;

                OnPreConnect();
                _ChannelStatus.SetConnecting(_RemoteEndPoint.Port, ChannelConstants.CONNECT_WARNING_MSEC);
                
                FirePortStateEvent(ChannelStateType.CONNECTING);

                try
                {
                    // The timeout is armed before BeginConnect, so a connect that never completes
                    // still ends up in Disconnect with CONNECTING_FAILED.
                    _ConnectTimeoutTimer.Enabled = true;
                    _Socket.BeginConnect(_RemoteEndPoint, OnSocketConnectCallback, _Socket);
                }
                catch (Exception ex)
                {
                    _ConnectTimeoutTimer.Enabled = false;
                    RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_CONNECT, ex);

                    Disconnect(ChannelStateType.CONNECTING_FAILED, runtimeError);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Acts only while CONNECTING or CONNECTED and not already disconnecting. Repeat calls from
        /// the timers, the callback or socket errors return early, with a scope pulse of 2 or 1
        /// showing which guard caught them.
        /// </summary>
        public void Disconnect(ChannelStateType channelStateType, RuntimeError errorInstance)
        {
            if (_ChannelStatus.ChannelState != ChannelStateType.CONNECTED &&
                _ChannelStatus.ChannelState != ChannelStateType.CONNECTING)
            {
                _BaseScopeChannels.DisconnectReEntered.PulseHigh(2);
                return;
            }

            if (_Disconnecting == true)
            {
                _BaseScopeChannels.DisconnectReEntered.PulseHigh(1);
                return;
            }

            using (new ScopeSentinel(_BaseScopeChannels.Disconnect, true))
            {
                // Set before the work begins so that re-entrant calls made during the sleep are
                // turned away.
                _Disconnecting = true;

                OnPreDisconnect();
                _ConnectTimeoutTimer.Enabled = false;
                _VerifyConnectionTimer.Enabled = false;

                if (_Socket != null)
                {
                    // The current disconnection pattern provides the controlling entity (ChannelManager for the moment)
                    // with a device disconnection event (i.e. channel state) after this disconnection implementation gets
                    // called to complete the disconnection process.  The device status channel connection in particular
                    // begins sending data immediately after a disconnect has been requested by the user.  Sometimes this
                    // implementation will time out on the data transmission and enter a disconnection path from the status
                    // channel before the user interface has processed the relevant device disconnection.  This will lead to
                    // the status channel begin requested to disconnect from a disconnection channel version of its connection
                    // logic.  This is particularly noticable when live sensor data is being pushed to the client across the status
                    // channel and the user requests a disconnection.  To guard against this condition a delay has been added
                    // immediately after the client beginning the disconnection procedure and prior to actually terminating
                    // the connection on the wire.  It is recommended to keep the connection active a sufficient time to allow the
                    // user interface to respond to the original disconnection request.
                    Thread.Sleep(ChannelConstants.DISCONNECTION_DELAY_MSEC);

                    // The socket is nulled at the end, which makes IsConnected false for the
                    // derived channels.
                    if (_Socket.Connected)
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                        _Socket.Disconnect(false);
                    }
                    _Socket.Close();
                    _Socket.Dispose();
                    _Socket = null;
                }

                _ChannelStatus.SetDisconnected(channelStateType, errorInstance);
                FirePortStateEvent(channelStateType);

                _Disconnecting = false;

                _BaseScopeChannels.Connected.State = false;

                OnPostDisconnect();
            }
        }

        protected void HandleSocketException(ChannelStateType channelState, ErrorCodeType errorCode, Exception ex)
        {
            RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, errorCode, ex);
            Disconnect(channelState, runtimeError);
        }

        private void OnConnectTimeoutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            using (new ScopeSentinel(_BaseScopeChannels.ConnectTimeout, true))
            {
                _ConnectTimeoutTimer.Enabled = false;

                RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_TIMEOUT, "Connection timeout occured");
                Disconnect(ChannelStateType.CONNECTING_FAILED, runtimeError);
            }
        }

        /// <summary>
        /// One-shot timer that re-arms itself only after a successful check, so checks never
        /// overlap. A readable socket with no bytes available means the peer has closed the link.
        /// </summary>
        private void OnVerifyConnectionTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _VerifyConnectionTimer.Enabled = false;

            try
            {
                // Method has been used to determine whether or not a TCP/IP connection has been terminated
                // abruptly.  The Poll method has been set to have a limited time out value to guard against
                // the condition where there is no client activity on the socket. We have noticed when there
                // is no activity on the socket we get a "Available" data of zero, indicating an abrupt
                // termination.  We've chosen to use a short poll time to minimize both the impact of this
                // method call on CPU utilization while addressing the errant condition when the socket is
                // idle.
                if (_Socket.Poll(ChannelConstants.CONNECTION_DROPPED_POLL_USEC, SelectMode.SelectRead) == true && _Socket.Available == 0)
                {
                    RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_KEEP_ALIVE_EXPIRED, "Verify connection test failed.");
                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                    return;
                }
            }
            catch (Exception ex)
            {
                RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_KEEP_ALIVE_CHECK, ex);
                Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                return;
            }

            // Re-start the connection verify timer for another round.
            _VerifyConnectionTimer.Enabled = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Both timers are stopped first so a late timeout cannot
        /// disconnect a link that has just connected.
        /// </summary>
        private void OnSocketConnectCallback(IAsyncResult ar)
        {
            using (new ScopeSentinel(_BaseScopeChannels.ConnectCallback, true))
            {
                Socket socket = null;

                _ConnectTimeoutTimer.Enabled = false;
                _VerifyConnectionTimer.Enabled = false;
                socket = (Socket)ar.AsyncState;
                if (socket == null)
                {
                    RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_SOCKET_NULL, "Null socket returned indicated the connection attemp failed.");
                    Disconnect(ChannelStateType.CONNECTING_FAILED, runtimeError);
                    return;
                }

                try
                {
                    // Check to see if the connect has been refused on the server side.  The
                    // 'connected' property will be false to indicate this state.  If the connection
                    // has been refused it means the server is already servicing another connection.
                    // Only one connection instance of this service is supported at any given time.
                    if (socket.Connected == false)
                    {
                        RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_REFUSED_NO_LISTENER, "Connection state indicates possible refusal do to no listener on the specified port.");
                        Disconnect(ChannelStateType.CONNECTING_FAILED, runtimeError);
                        return;
                    }

                    // Method has been used to determine whether or not a TCP/IP connection has been refused.  After
                    // notification of connection from the asynchronus connect function, we poll the socket for
                    // 'readable' data to check for connection refused.  If the socket is readable and there is no
                    // data the connection has been refused due to another connection already opened on the
                    // iVu terminal.
                    if (socket.Poll(ChannelConstants.CONNECTION_REFUSED_WAIT_MSEC * 1000, SelectMode.SelectRead) == true && socket.Available == 0)
                    {
                        RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_REFUSED_ALREADY_CONNECTED, "Socket poll indicates already connected to another client.");
                        Disconnect(ChannelStateType.CONNECTING_FAILED, runtimeError);
                        return;
                    }

                    try
                    {
                        _ChannelStatus.SetConnected();
                    }
                    catch (Exception ex)
                    {
                        RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, ex);
                        _BaseScopeChannels.SetChannelStatusUpdateException();
                        Disconnect(ChannelStateType.CONNECTING_FAILED, runtimeError);
                        return;
                    }

                    try
                    {
                        FirePortStateEvent(ChannelStateType.CONNECTED);
                    }
                    catch (Exception ex)
                    {
                        RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PORT_STATE, ex);
                        _BaseScopeChannels.SetFirePortStateEventException();
                        Disconnect(ChannelStateType.CONNECTING_FAILED, runtimeError);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    RuntimeError runtimeError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION_ASYNCH_CONNECT_CALLBACK, ex);
                    _BaseScopeChannels.SetConnectionException();
                    Disconnect(ChannelStateType.CONNECTING_FAILED, runtimeError);
                    return;
                }

                // The connected scope flag and OnChannelConnected are reached only after every
                // check and the CONNECTED event have succeeded.
                _BaseScopeChannels.Connected.State = true;

                OnChannelConnected();
            }
        }

        #endregion

        #region Public Properties

        public ChannelStatus ChannelStatus { get { return _ChannelStatus; } }

        /// <summary>
        /// Based only on whether a socket object exists, which is true from the start of Connect
        /// until Disconnect finishes, including the connecting phase.
        /// </summary>
        public Boolean IsConnected { get { return _Socket != null; } }

        #endregion
    }
}
