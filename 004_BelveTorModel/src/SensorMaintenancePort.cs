using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Timers;
using log4net;

using BelveTor.Common;
using BelveTor.Networking;

using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;

using Timer = System.Timers.Timer;

namespace BelveTor.Model
{
    public class SensorMaintenancePort
    {
        #region Private Members

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ErrorLocationType _ErrorLocation = ErrorLocationType.PORT_MAINTENANCE_CHANNEL;

        // -------------------------------------------------

        private MaintenanceOperationEventType _LastError;


        public MaintenanceOperationEventType LastError
        {
            get { return _LastError; }
            set { _LastError = value; }
        }

        private uint _LastLoginResponse;
        private uint _LastLoginToken;
        /// <summary>
        /// Read-once: returns the last login reply type and clears it to 0, so a second call
        /// without a new reply returns 0.
        /// </summary>
        public uint GetLastLoginResponse()
        {
            uint ret = _LastLoginResponse;
            _LastLoginResponse = 0;
            return ret;
        }

        public uint GetLastLoginToken()
        {
            uint ret = _LastLoginToken;
            _LastLoginToken = 0;
            return ret;
        }

        /// <summary>
        /// when data arrives, it is placed in this 
        /// </summary>
        private static readonly int INIT_BUFFER_LENGTH = 10000000;      // large enough to hold  payload up to 10 MB

        #region Private Members - Socket and Port Properties
        // operational members
        private System.Timers.Timer _ConnectTimeoutTimer = new System.Timers.Timer();
        private System.Timers.Timer _VerifyConnectionTimer = new Timer();
        private Socket _Socket = null;
        private IPEndPoint _RemoteEndPoint = null;

        // receive state and buffer
        private byte[] _RXBuffer = new byte[INIT_BUFFER_LENGTH];
        /// <summary>
        /// Size of the last completed payload; it is nonzero only while RXBufferReady is true.
        /// </summary>
        private int _RXBufferCount = 0;
        private bool _RXBufferReady = false;
        private ReceiveStateType _ReceiveState;
        /// <summary>
        /// Counts header bytes and then payload bytes together for the current frame.
        /// </summary>
        private int _BytesReceived;
        private ManualResetEvent _mre = new ManualResetEvent(false);

        private readonly StandardExportHeader _StandardExportHeader = new StandardExportHeader();

        private readonly ChannelStatus _ChannelStatus;

        private readonly CommandPortChannels _CommandPortScopeChannels;
        private readonly BasePortChannels _BaseScopeChannels;

        /// <summary>
        /// Set for the whole teardown in Disconnect, so that calls arriving from callbacks during
        /// the close are ignored.
        /// </summary>
        private bool _Disconnecting = false;        // Disconnect re-entrancy guard

        #endregion

        public bool RXBufferReady
        {
            get { return _RXBufferReady; }
            private set { _RXBufferReady = value; }
        }

        #region Constructor

        public SensorMaintenancePort(CommandPortChannels commandPortScopeChannels) 
        {
            _ChannelStatus = new ChannelStatus("Maintenance", commandPortScopeChannels.ChannelStatusUpdate);

            _CommandPortScopeChannels = commandPortScopeChannels;
            _BaseScopeChannels = commandPortScopeChannels;

            // connect timout protection
            _ConnectTimeoutTimer.AutoReset = false;
            _ConnectTimeoutTimer.Interval = ChannelConstants.CONNECT_TIMED_OUT_MSEC;
            _ConnectTimeoutTimer.Enabled = false;
            _ConnectTimeoutTimer.Elapsed += OnConnectTimeoutTimerElapsed;

            // connection verify protection
            _VerifyConnectionTimer.AutoReset = false;
            _VerifyConnectionTimer.Interval = ChannelConstants.VERIFY_CONNECTION_INTERVAL_MSEC;
            _VerifyConnectionTimer.Enabled = false;
            _VerifyConnectionTimer.Elapsed += OnVerifyConnectionTimerElapsed;
        }

        #endregion

    
        public event EventHandler<ChannelStateEventArgs> PortStateEvent;

        private void FirePortStateEvent(ChannelStateType eventType)
        {
            EventHandler<ChannelStateEventArgs> fireEvent = PortStateEvent;

            // check for listeners
            if (fireEvent != null)
            {
                using (new ScopeSentinel(_BaseScopeChannels.EventPortState))
                {
                    fireEvent(this, new ChannelStateEventArgs(eventType));
                }
            }
        }

        public event EventHandler<MaintenanceOperationEventArgs> MaintenanceOperationEvent;

        private void FireMaintenanceOperationEvent(MaintenanceOperationEventType eventType)
        {
            EventHandler<MaintenanceOperationEventArgs> fireEvent = MaintenanceOperationEvent;

            // check for listeners
            if (fireEvent != null)
            {
                fireEvent(this, new MaintenanceOperationEventArgs(eventType, 0, 0));
            }
        }

        private void FireEvent_StateUpdated(MaintenanceOperationEventArgs eventArgs)
        {
            EventHandler<MaintenanceOperationEventArgs> fireEvent = MaintenanceOperationEvent;

            // check for listeners
            if (fireEvent != null)
            {
                fireEvent(this, eventArgs);
            }
        }

        /// <summary>
        ///     Port status management properties 
        /// </summary>
        public ChannelStatus ChannelStatus
        {
            get { return _ChannelStatus; }
        }

        private void ResetResponseValues()
        {
            _RXBufferCount = 0;
        }

        #endregion

        #region Core Socket Networking and Error Handling

        private void HandleSocketException(ChannelStateType channelState, ErrorCodeType errorCode, Exception ex)
        {
            // create error instance
            RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, errorCode, ex);

            // make sure we are closed
            Disconnect(channelState, errorInstance);
        }

        public void Connect(IPv4Address ipAddress, int portNumber)
        {
            using (new ScopeSentinel(_BaseScopeChannels.ConnectBegin))
            {
                // The keep-alive block is three 32-bit values written in order: on/off flag, idle
                // time before the first probe (ms), and probe interval (ms). That makes 12 bytes,
                // the layout that IOControl KeepAliveValues expects.
                byte[] keepaliveArray = new byte[12];
                var wr = new BinaryWriter(new MemoryStream(keepaliveArray, 0, keepaliveArray.Length));

                if (ipAddress == null)
                {
                    throw new ArgumentNullException("ipAddress");
                }

                _RemoteEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress.Text), portNumber);

                _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                wr.Write(Convert.ToUInt32(true));
                wr.Write(ChannelConstants.KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC);
                wr.Write(ChannelConstants.KEEP_ALIVE_INTERVAL_MSEC);
                // Under a debugger, keep-alive is switched off so that pausing at a breakpoint
                // does not let the connection expire.
                if (Debugger.IsAttached)
                {
                    _Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, false);
                }
                else
                {
                    _Socket.IOControl(IOControlCode.KeepAliveValues, keepaliveArray, null);
                }

                // Clears the guard in case an earlier Disconnect ended by exception without
                // resetting it.
                _Disconnecting = false;

                // don't verify connection status until connected
                _VerifyConnectionTimer.Enabled = false;

                // initiate connection state & timeout handling
                _ChannelStatus.SetConnecting(_RemoteEndPoint.Port, ChannelConstants.CONNECT_WARNING_MSEC);
                _ConnectTimeoutTimer.Enabled = true;

                // The connect timeout timer is already running, so a connect that never completes
                // ends in CONNECTING_FAILED through OnConnectTimeoutTimerElapsed.
                _Socket.BeginConnect(_RemoteEndPoint, OnSocketConnectCallback, _Socket);
            }
        }



        public void Disconnect(ChannelStateType channelStateType, RuntimeError errorInstance)
        {
            // Does nothing beyond a scope pulse unless the channel is connecting or connected.
            // This makes repeated calls from timers and callbacks harmless.
            if (_ChannelStatus.ChannelState != ChannelStateType.CONNECTED && _ChannelStatus.ChannelState != ChannelStateType.CONNECTING)
            {
                _BaseScopeChannels.DisconnectReEntered.PulseHigh(2);        // Status PortMaintenance Disconnected
            }
            else if (_Disconnecting)
            {
                _BaseScopeChannels.DisconnectReEntered.PulseHigh(1);        // ReEntered Disconnect
            }
            else
            {
                using (new ScopeSentinel(_BaseScopeChannels.Disconnect))
                {
                    _Disconnecting = true;
                    // The timers are stopped first so they cannot start a second disconnect while
                    // the socket is torn down.
                    _ConnectTimeoutTimer.Enabled = false;      // initiate connection state & timeout handling
                    _VerifyConnectionTimer.Enabled = false;
                    // disconnect and close the socket & stream
                    if (_Socket != null)
                    {
                        Thread.Sleep(ChannelConstants.DISCONNECTION_DELAY_MSEC);    // give pending callbacks on servicing threads time to execute.

                        try
                        {
                            _Socket.Shutdown(SocketShutdown.Both);
                            _Socket.Disconnect(false);
                            _Socket.Close();
                            _Socket.Dispose();
                            _Socket = null;
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                        finally
                        {
                            if (_Socket != null)
                            {
                                _Socket.Close();
                                _Socket = null;
                            }
                        }
                    }

                    // flag as disconnected and release any blocked operations.
                    _ChannelStatus.SetDisconnected(channelStateType, errorInstance);
                    FirePortStateEvent(channelStateType);

                    _Disconnecting = false;
                    _BaseScopeChannels.Connected.State = false;
                    
                    // Only a disconnect caused by an error registers it.
                    if (errorInstance != null)
                    {
                        RuntimeError.RegisterFirst();
                    }
                }
            }
        }

        public bool IsConnected
        {
            get { return _Socket != null; }
        }

        private void OnConnectTimeoutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            using (new ScopeSentinel(_BaseScopeChannels.ConnectTimeout))
            {
                // AutoReset is false, so this is already stopped; clearing it again keeps Enabled
                // consistent with the state.
                _ConnectTimeoutTimer.Enabled = false;      // stop the timer
                RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_TIMEOUT, "Connection timeout occured");
                Disconnect(ChannelStateType.CONNECTING_FAILED, errorInstance);
            }
        }

        /// <summary>
        /// Call poll on the socket to verify that it is still open.  If not, the connection is disconnected
        /// and the timer stays disabled.  If the socket still shows open, the method re-enables the
        /// verification timer so it can elapse again.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVerifyConnectionTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Disarmed for the duration of the check and re-armed only if the socket still looks
            // alive, so checks never overlap.
            _VerifyConnectionTimer.Enabled = false;      // stop the timer
            try
            {
                // A socket that is readable with no bytes available has been closed by the peer.
                if (_Socket.Poll(ChannelConstants.CONNECTION_DROPPED_POLL_USEC, SelectMode.SelectRead) && (_Socket.Available == 0))
                {
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_KEEP_ALIVE_EXPIRED, "Verify connection indicates connection lost");
                    Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                    return;
                }
            }
            catch (Exception ex)
            {
                RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_KEEP_ALIVE_CHECK, ex);
                Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                return;
            }

            _VerifyConnectionTimer.Enabled = true;      // re-arm the timer
        }

        /// <summary>
        /// Handling for receiving a connection status along with the callback activities.
        /// </summary>
        /// <param name="ar"></param>
        private void OnSocketConnectCallback(IAsyncResult ar)
        {
            using (new ScopeSentinel(_BaseScopeChannels.ConnectCallback))
            {
                Socket workSocket = (Socket) ar.AsyncState;

                // clear the overall timeout watch
                _ConnectTimeoutTimer.Enabled = false;      // stop the timer
                _VerifyConnectionTimer.Enabled = false;

                // Same value as read above; the null check below applies to the async state passed
                // to BeginConnect.
                workSocket = (Socket) ar.AsyncState;
                if (workSocket == null)
                {
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_SOCKET_NULL, "Client socket was null");
                    Disconnect(ChannelStateType.CONNECTING_FAILED, errorInstance);
                    return;
                }

                try
                {
                    if (!workSocket.Connected)
                    {
                        RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_REFUSED_NO_LISTENER, "Client socket no longer connected");
                        Disconnect(ChannelStateType.CONNECTING_FAILED, errorInstance);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    _BaseScopeChannels.SetConnectionException();
                    
                    HandleSocketException(ChannelStateType.CONNECTING_FAILED, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_POLL, ex);
                    return;
                }

                // now check if the connection was rejected because another client has the socket open.  Typically, this shows
                // within 15 ms on a lan
                try
                {
                    // The poll takes microseconds, so the millisecond constant is multiplied by
                    // 1000. A server that accepts and then immediately closes shows up as readable
                    // with zero bytes.
                    if (workSocket.Poll(ChannelConstants.CONNECTION_REFUSED_WAIT_MSEC*1000, SelectMode.SelectRead) && (workSocket.Available == 0))
                    {
                        RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_REFUSED_ALREADY_CONNECTED, "Client poll indicates immediate refusal by server (port may already be in use)");
                        Disconnect(ChannelStateType.CONNECTING_FAILED, errorInstance);
                        return;
                    }

                    // client will wait for requests from the server - but can't send anything until some command is sent (timeout at server)
                    // prior to a command acceptance which results in a stream with the named port.
                    _ChannelStatus.SetConnected();
                    FirePortStateEvent(ChannelStateType.CONNECTED);

                    _BaseScopeChannels.Connected.State = true;
                }
                catch (Exception ex)
                {
                    _BaseScopeChannels.SetConnectionException();
                    
                    HandleSocketException(ChannelStateType.CONNECTING_FAILED, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_POLL, ex);
                }
            }
        }

        private void OnSocketSendCommandCallback(IAsyncResult ar)
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.TXCallback))
            {
                Socket workSocket = (Socket) ar.AsyncState;

                if (workSocket == null)
                {
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_NULL, "Client socket was null");
                    Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                    return;
                }

                try
                {
                    if (!workSocket.Connected)
                    {
                        RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED, "Client socket no longer connected");
                        Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_CLIENT_CONNECTED, ex);
                    return;
                }

                // BeginSend's async state is the socket, so only the completion flag is checked
                // here. The actual EndSend happens in SendRequestBytes.
                if (!ar.IsCompleted)
                {
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_COMPLETION_FLAG, "Asynch receive not completed");
                    Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                    return;
                }

                try
                {
                    _ChannelStatus.SetTXCompleted();
                }
                catch (Exception ex)
                {
                    _BaseScopeChannels.SetChannelStatusUpdateException();
                    
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, ex);
                    Disconnect(ChannelStateType.CONNECTION_ABORTED, errorInstance);
                    return;
                }

                try
                {
                    FireMaintenanceOperationEvent(MaintenanceOperationEventType.SEND_SUCCESS);
                }
                catch (Exception ex)
                {
                    _BaseScopeChannels.SetFirePortStateEventException();
                    
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL, ex);
                    Disconnect(ChannelStateType.CONNECTION_ABORTED, errorInstance);
                }
            }
        }

        private void OnSocketSendFileCallback(IAsyncResult ar)
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.TXCallback))
            {
                Log.DebugFormat("OnSocketSendFileCallback.Enter");
                Socket workSocket = (Socket) ar.AsyncState;

                if (workSocket == null)
                {
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_NULL, "Client socket was null");
                    Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                }
                else
                {
                    try
                    {
                        if (!workSocket.Connected)
                        {
                            RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED, "Client socket no longer connected");
                            Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_CLIENT_CONNECTED, ex);
                        return;
                    }

                    if (!ar.IsCompleted)
                    {
                        RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_COMPLETION_FLAG, "Asynch receive not completed");
                        Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                        return;
                    }

                    try
                    {
                        _ChannelStatus.SetTXCompleted();
                    }
                    catch (Exception ex)
                    {
                        _BaseScopeChannels.SetChannelStatusUpdateException();
                        
                        RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, ex);
                        Disconnect(ChannelStateType.CONNECTION_ABORTED, errorInstance);
                        return;
                    }

                    try
                    {
                        FireMaintenanceOperationEvent(MaintenanceOperationEventType.FILE_UPLOAD_COMPLETED);
                    }
                    catch (Exception ex)
                    {
                        _BaseScopeChannels.SetFirePortStateEventException();
                        
                        RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL, ex);
                        Disconnect(ChannelStateType.CONNECTION_ABORTED, errorInstance);
                    }
                }
            }
        }

        private readonly object rxLock = new object();

        private void OnSocketReceiveResponseCallback(IAsyncResult ar)
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.RXCallback))
            {
                Socket workSocket = (Socket)ar.AsyncState;
                int thisRead = 0;

                if (workSocket == null)
                {
                    HandleRxError("SensorMaintenancePort::OnSocketReceiveDataCallback null socket", MaintenanceOperationEventType.DISCONNECTED);
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_NULL, "Client socket was null");
                    Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                    return;
                }

                try
                {
                    if (!workSocket.Connected)
                    {
                        HandleRxError("SensorMaintenancePort::OnSocketReceiveDataCallback client no longer indicates connected", MaintenanceOperationEventType.DISCONNECTED);
                        RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED, "Client socket no longer connected");
                        Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    HandleRxError("SensorMaintenancePort::OnSocketReceiveDataCallback outer tr/catch exception", MaintenanceOperationEventType.DISCONNECTED);
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_CLIENT_CONNECTED, ex);
                    return;
                }

                try
                {
                    thisRead = workSocket.EndReceive(ar);
                }
                catch (Exception ex)
                {
                    HandleRxError("SensorMaintenancePort::OnSocketReceiveDataCallback end receive exception", MaintenanceOperationEventType.DISCONNECTED);
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_END_RECEIVE, ex);
                    return;
                }

                // A zero-byte read means the peer closed the connection in an orderly way.
                if (thisRead <= 0)
                {
                    HandleRxError("SensorMaintenancePort::OnSocketReceiveDataCallback bytesRead <= 0", MaintenanceOperationEventType.DISCONNECTED);
                    RuntimeError errorInstance = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_ZERO_BYTE_READ, "Client bytes read <= 0");
                    Disconnect(ChannelStateType.CONNECTION_LOST, errorInstance);
                    return;
                }

                // Serializes the receive state machine. Socket callbacks can run on different pool
                // threads, and each one re-arms the next receive from inside this lock.
                lock (rxLock)
                {
                    try
                    {
                        _ChannelStatus.SetRXBytesReceived(thisRead, ChannelConstants.RECEIVE_WARNING_MSEC);

                        switch (_ReceiveState)
                        {
                        case ReceiveStateType.RECEIVING_HEADER:
                            _BytesReceived += thisRead;
                            if (_BytesReceived < StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES)
                            {
                                // The header can arrive in pieces. Ask only for the bytes still
                                // missing, written right after those already held, so the next
                                // header never spills into this buffer.
                                _Socket.BeginReceive(_RXBuffer, _BytesReceived, StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES - _BytesReceived, SocketFlags.None, OnSocketReceiveResponseCallback, _Socket);
                            }
                            else
                            {
                                _ChannelStatus.SetRXCompleted();
                                bool summaryOk;
                                using (var ms = new MemoryStream(_RXBuffer))
                                {
                                    using (var rdr = new BinaryReader(ms))
                                    {
                                        // The parser is given the byte count actually held, not
                                        // the whole 10 MB buffer length.
                                        summaryOk = _StandardExportHeader.FromStream(rdr, _BytesReceived);
                                    }
                                }

                                if (!summaryOk)
                                {
                                    HandleRxError("SensorMaintenancePort::OnSocketReceiveDataCallback parse export header failure", MaintenanceOperationEventType.INSPECTION_DOWNLOAD_ERROR_PARAM);
                                    return;
                                }
                                else
                                {
                                    Log.DebugFormat("StandardExportHeader: Type={0}, Inst={1}", _StandardExportHeader.PayloadType, _StandardExportHeader.PayloadInstance);

                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_UPLOAD_COMPLETE)
                                    {
                                        Log.ErrorFormat("SensorMaintenancePort::OnSocketReceiveDataCallback - Inspection upload complete for slot:{0}", _StandardExportHeader.PayloadInstance);
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_UPLOAD_FEATURES_INCOMPATIBLE)
                                    {
                                        HandleRxComplete(MaintenanceOperationEventType.INSPECTION_UPLOAD_ERROR_FEATURE_INCOMPATIBLE);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_UPLOAD_FEATURES_INCOMPATIBLE_REJECTED)
                                    {
                                        HandleRxComplete(MaintenanceOperationEventType.INSPECTION_UPLOAD_ERROR_FEATURE_INCOMPATIBLE_REJECTED);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_OFF_TO_ON)
                                    {
                                        HandleRxComplete(MaintenanceOperationEventType.INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_OFF_TO_ON);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_ON_TO_OFF)
                                    {
                                        HandleRxComplete(MaintenanceOperationEventType.INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_ON_TO_OFF);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_MULTIPLIER)
                                    {
                                        HandleRxComplete(MaintenanceOperationEventType.INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_MULTIPLIER);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_UNIT_NAME)
                                    {
                                        HandleRxComplete(MaintenanceOperationEventType.INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_UNIT_NAME);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_PRECISION)
                                    {
                                        HandleRxComplete(MaintenanceOperationEventType.INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_PRECISION);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_MODE)
                                    {
                                        HandleRxComplete(MaintenanceOperationEventType.INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_MODE);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_NO_SUCH_INSPECTION)
                                    {
                                        HandleRxError($"SensorMaintenancePort::OnSocketReceiveDataCallback - No such inspection:{_StandardExportHeader.PayloadInstance}", MaintenanceOperationEventType.INSPECTION_DOWNLOAD_ERROR_NO_SUCH_INSPECTION);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_BAD_PARAMETER)
                                    {
                                        HandleRxError($"SensorMaintenancePort::OnSocketReceiveDataCallback - Bad parameter:{_StandardExportHeader.PayloadInstance}", MaintenanceOperationEventType.INSPECTION_DOWNLOAD_ERROR_PARAM);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSPECTION_SLOT_LIST_ERROR)
                                    {
                                        HandleRxError($"SensorMaintenancePort::OnSocketReceiveDataCallback - Slot List Error: {_StandardExportHeader.PayloadInstance}", MaintenanceOperationEventType.INSPECTION_SLOT_LIST_REQUEST_ERROR);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSPECTION_SLOT_LIST)
                                    {
                                        StartReceivePayload((int) _StandardExportHeader.PayloadInfo.SizeBytes);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_COMPATIBLE_PLATFORM_VERSION_LIST)
                                    {
                                        StartReceivePayload((int) _StandardExportHeader.PayloadInfo.SizeBytes);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO_ERROR)
                                    {
                                        HandleRxError($"SensorMaintenancePort::OnSocketReceiveDataCallback - Slot List Error: {_StandardExportHeader.PayloadInstance}", MaintenanceOperationEventType.SENSOR_INFO_REQUEST_ERROR);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO)
                                    {
                                        StartReceivePayload((int)_StandardExportHeader.PayloadInfo.SizeBytes);
                                        return;
                                    }

                                    // Login replies carry no payload. The reply type is recorded
                                    // so a caller can pick it up once through
                                    // GetLastLoginResponse.
                                    if (_StandardExportHeader.PayloadType == (int)MaintenanceCommandType.LOGIN_REQUEST)
                                    {
                                        _LastLoginResponse = (uint)MaintenanceCommandType.LOGIN_REQUEST;
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }

                                    if (_StandardExportHeader.PayloadType == (int)MaintenanceCommandType.LOGIN_ESTABLISHED_QUERY)
                                    {
                                        _LastLoginResponse = (uint)MaintenanceCommandType.LOGIN_ESTABLISHED_QUERY;
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }


                                    if (_StandardExportHeader.PayloadType == (int)MaintenanceCommandType.LOGIN_ESTABLISHED)
                                    {
                                        _LastLoginResponse = (uint)MaintenanceCommandType.LOGIN_ESTABLISHED;
                                        // The token rides in the header's instance field;
                                        // GetLastLoginToken hands it out once and then clears it.
                                        _LastLoginToken = _StandardExportHeader.PayloadInstance;
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }

                                    if (_StandardExportHeader.PayloadType == (int)MaintenanceCommandType.LOGIN_CREDENTIAL_TYPE)
                                    {
                                        _LastLoginResponse = (uint)MaintenanceCommandType.LOGIN_CREDENTIAL_TYPE;
                                        _LastLoginToken = _StandardExportHeader.PayloadInstance;
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }

                                    if (_StandardExportHeader.PayloadType == (int)MaintenanceCommandType.PROVIDE_SALT)
                                    {
                                        _LastLoginResponse = (uint)MaintenanceCommandType.PROVIDE_SALT;
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }

                                    if (_StandardExportHeader.PayloadType == (int)MaintenanceCommandType.LOGIN_TOKEN)
                                    {
                                        _LastLoginResponse = (uint)MaintenanceCommandType.LOGIN_TOKEN;
                                        _LastLoginToken = _StandardExportHeader.PayloadInstance;
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }

                                    if (_StandardExportHeader.PayloadType == (int) MaintenanceCommandType.DEFCON_NORMAL)
                                    {
                                        _LastLoginResponse = (uint)MaintenanceCommandType.DEFCON_NORMAL;
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == (int) MaintenanceCommandType.DEFCON_UPDATE_PREPARE)
                                    {
                                        _LastLoginResponse = (uint)MaintenanceCommandType.DEFCON_UPDATE_PREPARE;
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == (int) MaintenanceCommandType.DEFCON_TRACTOR)
                                    {
                                        _LastLoginResponse = (uint)MaintenanceCommandType.DEFCON_TRACTOR;
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }
                                    // Payload types 100 to 199 are firmware update messages. The
                                    // header is consumed here and no payload is read.
                                    if (_StandardExportHeader.PayloadType >= 100 &&
                                        _StandardExportHeader.PayloadType <= 199)
                                    {
                                        // slightly different for FW update messages
                                        MaintenanceOperationEventType rxMessage = MaintenanceOperationEventType.FW_UPDATE_ERROR;
                                        MaintenanceOperationEventArgs eventArgument;
                                        bool isRebooting;

                                        switch (_StandardExportHeader.PayloadType)
                                        {
                                        // These values are 101 to 105 and 110. They report
                                        // update status; any other value from 120 to 149 counts as
                                        // a preview OK, and every remaining value in the range
                                        // counts as an error.
                                        case StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_SYSTEM_SHUTDOWN:
                                        case StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_UPLOADING:
                                        case StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_VERIFYING:
                                        case StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_STORING:
                                        case StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_REBOOTING:
                                        case StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_SET_TIMEOUT:
                                            rxMessage = MaintenanceOperationEventType.FW_UPDATE_STATUS;
                                            break;

                                        default:
                                            if (_StandardExportHeader.PayloadType >= StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_VALUE_MINIMUM &&
                                                _StandardExportHeader.PayloadType <= StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_VALUE_MAXIMUM)
                                            {
                                                rxMessage = MaintenanceOperationEventType.FW_UPDATE_PREVIEW_OK;
                                            }
                                            break;
                                        }

                                        // value in [payload base, payload max] but NOT a status or preview result ==> register unique error
                                        if (rxMessage == MaintenanceOperationEventType.FW_UPDATE_ERROR)
                                        {
                                            // Each unexpected firmware code maps to its own error
                                            // code, offset by 30000. For example, payload type 150
                                            // registers error 30150.
                                            RuntimeError.Register(_ErrorLocation, (ErrorCodeType) _StandardExportHeader.PayloadType + 30000, 
                                                                                  $"StandardExportHeader.{_StandardExportHeader.PayloadType}");
                                        }

                                        eventArgument = new MaintenanceOperationEventArgs(rxMessage, _StandardExportHeader.PayloadType, _StandardExportHeader.PayloadInstance);
                                        // Type 105 ends the status stream; other status codes keep
                                        // listening for the next header.
                                        isRebooting = (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_FW_UPDATE_REBOOTING);

                                        // The wait handle is set before the event fires and before
                                        // the next receive re-arms. Because BeginReceiveData
                                        // resets the same handle, a waiter that has not yet woken
                                        // can miss this signal.
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        FireEvent_StateUpdated(eventArgument);
                                        if ( (rxMessage == MaintenanceOperationEventType.FW_UPDATE_STATUS) && (!isRebooting) )
                                        {
                                            BeginReceiveData();
                                        }
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DEVICE_SETTINGS_DOWNLOAD)
                                    {
                                        StartReceivePayload((int)_StandardExportHeader.PayloadInfo.SizeBytes);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DEVICE_SETTINGS_DOWNLOAD_ERROR)
                                    {
                                        HandleRxError($"SensorMaintenancePort::OnSocketReceiveDataCallback - DeviceSettings Download Failed: {_StandardExportHeader.PayloadInstance}", MaintenanceOperationEventType.DEVICE_SETTINGS_DOWNLOAD_REQUEST_ERROR);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DEVICE_SETTINGS_UPLOAD)
                                    {
                                        HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                        return;
                                    }
                                    if (_StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DEVICE_SETTINGS_UPLOAD_ERROR)
                                    {
                                        HandleRxError($"SensorMaintenancePort::OnSocketReceiveDataCallback - DeviceSettings Upload Failed: {_StandardExportHeader.PayloadInstance}", MaintenanceOperationEventType.DEVICE_SETTINGS_UPLOAD_REQUEST_ERROR);
                                        return;
                                    }
                                    // Anything not matched above must be an inspection definition;
                                    // every other type ends the receive as an incompatible
                                    // download.
                                    if (_StandardExportHeader.PayloadType != StandardExportHeader.PAYLOAD_TYPE_INSPECTION_DEFINITION)
                                    {
                                        HandleRxError("SensorMaintenancePort Wrong Payload Type", MaintenanceOperationEventType.INSPECTION_DOWNLOAD_ERROR_INCOMPATIBLE);
                                        return;
                                    }
                                    StartReceivePayload((int) _StandardExportHeader.PayloadInfo.SizeBytes);
                                }
                            }
                            break;
                        case ReceiveStateType.RECEIVING_DATA:
                            {
                                _BytesReceived += thisRead;
                                // Bytes still owed for the frame: header size plus declared
                                // payload size, minus everything counted so far (header bytes plus
                                // payload bytes). Example: a 32-byte header and a 100-byte payload
                                // with 60 payload bytes read gives 132 - 92 = 40.
                                int remaining = _StandardExportHeader.Size + (int) _StandardExportHeader.PayloadInfo.SizeBytes - _BytesReceived;

                                if (remaining > 0)
                                {
                                    // The payload write offset excludes the header, because
                                    // StartReceivePayload begins the payload at index 0 of the
                                    // buffer and overwrites the header bytes there.
                                    _Socket.BeginReceive(_RXBuffer, _BytesReceived - _StandardExportHeader.Size, remaining, SocketFlags.None, OnSocketReceiveResponseCallback, _Socket);
                                }
                                else
                                {
                                    _ReceiveState = ReceiveStateType.RECEIVED;
                                    _ChannelStatus.SetRXCompleted();

                                    // A payload instance of zero leaves the buffer not ready; the
                                    // wait handle is signalled in either case.
                                    if (_StandardExportHeader.PayloadInstance > 0)
                                    {
                                        _RXBufferReady = true;
                                        _RXBufferCount = (int) _StandardExportHeader.PayloadInfo.SizeBytes;
                                    }
                                    HandleRxComplete(MaintenanceOperationEventType.SUCCESS);
                                }
                            }
                            break;
                        default:
                            HandleRxError("SensorMaintenancePort Internal State Error", MaintenanceOperationEventType.INTERNAL_ERROR);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The receive waiter is released before the disconnect, so blocked callers
                        // wake up with an error recorded.
                        HandleRxError("SensorMaintenancePort::OnSocketReceiveDataCallback outer tr/catch exception", MaintenanceOperationEventType.DISCONNECTED);
                        HandleSocketException(ChannelStateType.CONNECTION_ABORTED, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION_ASYNCH_RECEIVE_CALLBACK, ex);
                    }
                }
            }
        }

        private void StartReceivePayload(int len)
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.RXBeginInternal))
            {
                // Rejects negative sizes and any size that would overflow the header-plus-payload
                // sum used in the RECEIVING_DATA branch.
                if (len < 0 || len > int.MaxValue - _StandardExportHeader.Size)
                {
                    HandleRxError($"SensorMaintenancePort::StartReceivePayload invalid payload size: {len}", MaintenanceOperationEventType.INSPECTION_DOWNLOAD_ERROR_PARAM);
                    return;
                }

                if (_RXBuffer.Length < len)
                {
                    // Grows to twice the needed size so that slightly larger later payloads reuse
                    // the buffer; near int.MaxValue it takes the exact size to avoid overflow.
                    // Example: len 12,000,000 against the 10,000,000-byte buffer allocates
                    // 24,000,000.
                    _RXBuffer = new byte[len <= int.MaxValue / 2 ? len*2 : len];
                }

                // The state must switch before BeginReceive, because the callback can run on
                // another thread before this method returns.
                _ReceiveState = ReceiveStateType.RECEIVING_DATA;
                _ChannelStatus.SetKnownRXStarted(len, ChannelConstants.RECEIVE_WARNING_MSEC);
                _Socket.BeginReceive(_RXBuffer, 0, len, SocketFlags.None, OnSocketReceiveResponseCallback, _Socket);
            }
        }

        #endregion Core Socket Networking and Error Handling

        #region Send Commands

        public void SendRequestBytes(byte[] txBuffer, int txBufferOffset, int txBufferLength)
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.TXBegin))
            {
                if (txBuffer == null)
                {
                    throw new ArgumentNullException("txBuffer");
                }

                if (txBufferLength <= 0)
                {
                    throw new ArgumentOutOfRangeException("txBufferLength");
                }

                // With no socket, the send is silently skipped and no event fires.
                if (_Socket == null)
                {
                    return;
                }

                try
                {
                    // Clears the previous response count before a new request.
                    ResetResponseValues();
                    _ChannelStatus.SetTXStarted(txBufferLength, ChannelConstants.TRANSMIT_WARNING_MSEC);
                    var res = _Socket.BeginSend(txBuffer, txBufferOffset, txBufferLength, SocketFlags.None, OnSocketSendFileCallback, _Socket);
                    // The send blocks the caller until it completes. The callback also runs and
                    // reports FILE_UPLOAD_COMPLETED.
                    res.AsyncWaitHandle.WaitOne();
                    _Socket.EndSend(res);
                }
                catch (Exception ex)
                {
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_CLIENT_CONNECTED, ex);
                }
            }
        }

        #endregion Send Commands

        #region Asynch Data Receive

        /// <summary>
        /// Starts reading one framed response (a header, then an optional payload) and returns the
        /// event that is set when it finishes with success or error. With no socket, the event is
        /// set immediately.
        /// </summary>
        public ManualResetEvent BeginReceiveData()
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.RXBegin))
            {
                Log.DebugFormat("BeginRecieveData()");
                
                // The event must be reset before the receive starts; otherwise a fast callback
                // could set it and then have that signal lost.
                _mre.Reset();
                _StandardExportHeader.Reset();
                _BytesReceived = 0;
                _ReceiveState = ReceiveStateType.RECEIVING_HEADER;
                _ChannelStatus.SetKnownRXStarted(StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES, ChannelConstants.RECEIVE_WARNING_MSEC);

                if (_Socket == null)
                {
                    _mre.Set();
                }
                else
                {
                    // Reads begin at offset 0, because _BytesReceived was just cleared.
                    _Socket.BeginReceive(_RXBuffer, _BytesReceived, StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES, SocketFlags.None, OnSocketReceiveResponseCallback, _Socket);
                }

                return _mre;
            }
        }

        #endregion Asynch Data Receive

        #region High Level Command Operations and State Management

        private enum ReceiveStateType
        {
            IDLE = 0,
            RECEIVING_HEADER,
            RECEIVING_DATA,
            RECEIVE_ERROR,
            RECEIVED
        }

        /// <summary>
        /// Ends the current receive in the error state and wakes the waiter. LastError holds the
        /// reason.
        /// </summary>
        private void HandleRxError(string errorMessage, MaintenanceOperationEventType error)
        {
            Log.Error(errorMessage);
            this._LastError = error;
            _StandardExportHeader.Reset();
            _ReceiveState = ReceiveStateType.RECEIVE_ERROR;
            _mre.Set();
        }

        /// <summary>
        /// Ends the receive normally. completionType can also be a warning or error outcome that
        /// the header reported without a payload.
        /// </summary>
        private void HandleRxComplete(MaintenanceOperationEventType completionType = MaintenanceOperationEventType.SUCCESS)
        {
            Log.DebugFormat("RxComplete()");
            this._LastError = completionType;
            _StandardExportHeader.Reset();
            _ReceiveState = ReceiveStateType.IDLE;
            _mre.Set();
        }

        //  Releases the RX Buffer.
        public void ReleaseRXBuffer()
        {
            _ReceiveState = ReceiveStateType.IDLE;
            _RXBufferReady = false;
            _RXBufferCount = 0;
        }

        //  Releases the RX Buffer & returns a byte[] with the data.
        public byte[] GetAndReleaseByteBuffer()
        {
            // Returns null unless a payload was fully received with a nonzero instance; a copy is
            // returned and the buffer is released.
            if (_RXBufferReady && (_RXBufferCount != 0))
            {
                var buf = new byte[_RXBufferCount];
                Array.Copy(_RXBuffer, buf, _RXBufferCount);
                ReleaseRXBuffer();
                return buf;
            }
            return null;
        }
                
        #region FirmwareUpateStatus
        private struct FirmwareUpdateStatus
        {
            // Firmware update operation has been de-constructed into three phases:
            //  1.  Copy the new firmware by RAMLOAD into a file, store the file in NV to a standard location
            //  2.  Preview the update ::  validate CRC, validate version numbers, etc.
            //      Optional:  Update the local resourceID and install as 'BOOT' to create a firmware
            //                 that can be pulled by a laser head in its PCB module.
            //  3.  Install the update --> reboot, etc.  Get a status update and see that all is well.
            // Hence, the original 5-minute timeout is now seeming to be too blunt.
            //
            private static UInt32 FW_UPDATE_PREVIW_VALID_UPGRADING = 101;
            private static UInt32 FW_UPDATE_PREVIW_VALID_DOWNGRADING = 102;
            private static UInt32 FW_UPDATE_PREVIW_INVALID_UNKNOWN = 300;
            private static UInt32 FW_UPDATE_PREVIW_INVALID_PRODUCT_ID = 301;
            private static UInt32 FW_UPDATE_PREVIW_INVALID_VERSION_TOO_LOW = 302;
            private static UInt32 FW_UPDATE_FULL_OK = 400;
            private static UInt32 FW_UPDATE_FULL_WAITING_FOR_SHUTDOWN = 401;
            private static UInt32 FW_UPDATE_FULL_FAIL_UNKNOWN = 500;
            private static UInt32 FW_UPDATE_FULL_FAIL_CLIENTS_CONNECTED = 501;
            private static UInt32 FW_UPDATE_FULL_FAIL_INTERNAL_NOT_RUNNING = 502;
            private static UInt32 FW_UPDATE_FULL_FAIL_INTERNAL_MAILBOX = 503;
            private static UInt32 FW_UPDATE_FULL_FAIL_INTERNAL_TASK_UNRESPONSIVE = 504;
            private static UInt32 FW_UPDATE_FULL_INVALID_CRC = 505;

            /*
            FW Update Preview Codes (100 block)
              --> Result on Firmware check (100 block)
            : 100 - FW Upgrade OK to continue.      Rx CRC good and md.version > UPGRADE_MIN, md.versionMajor == UPGRADE_MAJOR_VERSION, md.versionMinor >= UPGRADE_MIN_MINOR, products match.
            : 101 - FW Upgrading detected.          md.version > fl version
            : 102 - FW Downgrading detected.        md.version <= fl version
            : 300- 319 - Unknow/ companion detect parameter changes in the package !=> NOT OK to continue
            : 300 - unknown error                <== (N.B.: watch the max for try/catch operator bank, 315)
            : 301 - Wrong ProductID in package.
            : 302 - TOO Low Firmware Version in Package
                  - Rx CRC bad or md.version <= fl version or > UPGRADE_MIN or md.versionMajor < UPGRADE_MAJOR_VERSION, md.versionMinor < UPGRADE_MIN_MINOR, products match

              --> Result on FW installation
            : 400- 419 - Unknown / Install-time issues --> ok
            : 400 - Ok. ObjectReceiver is dead, objects will be loaded again on next power cycle.
            : 401 - Shutdown is waiting for ObjectReceiver to differentiate that it is dead.
            : 420- 439 - Companion issues at install --> Result on companion FW install
            : 420 - Unknown / Install-time issues
            : 440- 469 - Fatal errors --> MAJOR FW exceptions / Problems to restart system with error condition on check
            : 500 - Fatal errors => Unknown / Install-time issues
            : 501 - Fatal error => Clients connected
            : 502 - Shutdown found Chunk-Task in internal mode not running! FW incompatibility somewhere
            : 503 - Shutdown mailbox indicates busy or confused
            : 504 - Shutdown indicates ObjectInsatller unresponsive or Reboot not possible
            : 505 - Shutdown says, file CRC not ok!
          */
        }
        #endregion

        #endregion High Level Command Operations and State Management
    }
}
