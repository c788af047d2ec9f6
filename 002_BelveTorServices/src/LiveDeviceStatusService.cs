/*
 * Polls a sensor's live device status over a DeviceStatusChannel and republishes it as
 * change-notified properties, injected sensor data values and kickoff events. StartService binds
 * to the sensor's data values, resets counters, marks the service STARTING and opens the
 * connection. OnPortStateEvent then moves it to RUNNING and starts the refresh timer, or stops it
 * as aborted when the connection fails or drops. Each timer tick copies the latest cached buffer,
 * parses it into the shared DeviceStatus and hands it to OnDeviceStatusValueUpdated, which derives
 * Ethernet packet rates and a retransmit warning. StopService halts refreshing, drops the sensor
 * references and leaves the service STOPPED or ABORTED, so StartService may be called again.
 */
namespace BelveTor.Services
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows.Threading;

    using BelveTor.Model;
    using BelveTor.Model.Common;
    using BelveTor.Model.ScopeServer;
    using BelveTor.Model.Values;

    #endregion

    /// <summary>
    /// Runs its refresh on a DispatcherTimer, so ticks, property-change notifications and kickoff
    /// events are raised on the dispatcher thread that constructed the service.
    /// </summary>
    public class LiveDeviceStatusService : IService, INotifyPropertyChanged
    {
        #region Constants / Scope Support

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Size of the fixed refresh buffer; it is also the maximum byte count passed to
        /// CopyCachedBuffer, so a status record longer than 1000 bytes cannot be copied in one
        /// piece.
        /// </summary>
        private static readonly int MAX_REFRESH_BUFFER_SIZE_BYTES = 1000;
        /// <summary>
        /// Poll period of the refresh timer; four ticks per second.
        /// </summary>
        private const int LIVE_DEVICE_STATUS_REFRESH_MSEC = 250;
        /// <summary>
        /// Compared against RTXPacketsPercent, which is already scaled by 100, so the limit is 0.30
        /// percent: three retransmitted packets per thousand sent.
        /// </summary>
        private const double ETHERNET_RTX_PACKETS_WARNING_LIMIT_PERCENT = 0.30;
        /// <summary>
        /// Number of consecutive rate windows above the retransmit limit needed before
        /// RTXPacketsWarning turns true.
        /// </summary>
        private const uint ETHERNET_RTX_PACKETS_WARNING_COUNT_THRESHOLD = 2;
        private readonly ServiceChannels _ScopeChannels = Scope.DeviceStatusService;
        #endregion

        #region Instance Data

        private readonly DispatcherTimer _RefreshTimer = new DispatcherTimer();
        /// <summary>
        /// Backing store shared by _RefreshMemoryStream and _RefreshBinaryReader; the port copies
        /// into it in place, so the reader sees new data without being recreated.
        /// </summary>
        private readonly byte[] _RefreshBuffer = new byte[MAX_REFRESH_BUFFER_SIZE_BYTES];
        /// <summary>
        /// The connection to the sensor's live status channel; its port thread is run through
        /// StartThreads and StopThreads, and its state changes arrive in OnPortStateEvent.
        /// </summary>
        private readonly DeviceStatusChannel _DeviceStatusPort = new DeviceStatusChannel("Live Device Status", Scope.DeviceStatusChannel);
        /// <summary>
        /// Times the current packet-rate window; restarted on the first update after a start and
        /// after each rate computation.
        /// </summary>
        private readonly Stopwatch _UpdateRateStopWatch = new Stopwatch();
        private readonly MemoryStream _RefreshMemoryStream;
        private readonly BinaryReader _RefreshBinaryReader;
        /// <summary>
        /// Parsed copy of the most recent complete status record; reset on each start and
        /// overwritten in place on every successful refresh, and exposed as RawDeviceStatus.
        /// </summary>
        private readonly DeviceStatus _DeviceStatus = new DeviceStatus();
        private ServiceStateType _ServiceState;
        private Sensor _Sensor;
        /// <summary>
        /// Carried from one CopyCachedBuffer call to the next; it is both passed in and replaced by
        /// the returned incomplete index, so a partially received record is tracked across ticks.
        /// </summary>
        private int _RefreshBufferByteCount;

        /// <summary>
        /// Reused for every update and cleared before each build of the custom string.
        /// </summary>
        private StringBuilder _IECustomStringBuilder = new StringBuilder();
        /// <summary>
        /// Gate for the refresh timer; checked on every tick and when the connection completes, and
        /// cleared by StopService.
        /// </summary>
        private bool _RefreshEnabled;

        /// <summary>
        /// Zero means no status record has been processed since the last start, which makes the
        /// next update seed the packet baselines.
        /// </summary>
        private uint _TotalUpdates;
        /// <summary>
        /// Last kickoff request seen; starts at the disabled value, so a device that reports
        /// disabled from the outset raises no event.
        /// </summary>
        private ushort _KickoffRequest = Convert.ToUInt16(DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_DISABLED);

        /// <summary>
        /// Packet counter snapshots at the start of the current rate window; rates are the growth
        /// of each total since these values.
        /// </summary>
        private uint _PreviousRXPackets = 0;
        private uint _PreviousTXPackets = 0;
        private uint _PreviousRTXPackets = 0;
        private uint _RXPacketsPerSecond = 0;
        private uint _TXPacketsPerSecond = 0;
        private uint _RTXPacketsPerSecond = 0;
        private double _RTXPacketsPercent = 0;
        /// <summary>
        /// Counts consecutive rate windows whose retransmit percentage exceeded the limit; any
        /// window at or below the limit resets it to zero.
        /// </summary>
        private uint _RTXPacketsWarningCount = 0;
        private bool _RTXPacketsWarning = false;

        private string _IndustrialProtocolCustomString;
        private DeviceStatus.FTPConnectionStatusType _FTPConnectionStatus;

        private DeviceStatus.SensorCalibrationState _CalibrationState;

        /// <summary>
        /// Not reset by StartService, so after a restart the first record only signals a directory
        /// change when its count differs from the value last seen.
        /// </summary>
        private uint _PreviousInspectionDirectoryChangeCount;

        /// <summary>
        /// Sensor data values looked up by path in StartService, written from each status record,
        /// and set to null in StopService.
        /// </summary>
        private InspectionInfoListValue _InspectionInfoListValue;
        private Integer32Value _TotalCapturedLogsValue;

        private BooleanValue _ReadyStateValue;
        private BooleanValue _SystemErrorStateValue;
        private BooleanValue _OnlineStateValue;
        private BooleanValue _TriggerLevelStateValue;
        private EnumerationValue _DIO1Status;
        private EnumerationValue _DIO2Status;
        private EnumerationValue _DIO3Status;
        private EnumerationValue _DIO4Status;
        private EnumerationValue _DIO5Status;

        private bool _ActivateInspectionPending;
        private bool _RemoteTeachLatched;
        private bool _OnlineState;
        private bool _InspectionLogFull;

        private uint _LiveInspectionsStarted;
        private uint _LiveInspectionsFinished;
        private uint _ActiveInspectionSlotNumber;
        private uint _ActiveFrameNumber;
        private float _InspectionRatePerSecond;

        private bool _TrainingPatternPending;
        private bool _ApplyingChangesPending;
        private bool _UntriggeredChangesPending;
        private bool _UntriggeredInspectionPending;
        #endregion

        #region Events

        /// <summary>
        /// Raised through the ServiceState setter, only when the state actually changes.
        /// </summary>
        public event EventHandler<ServiceEventArgs> ServiceEvent;
        /// <summary>
        /// Raised from UpdateKickoffRequest when the device's kickoff request changes to one of the
        /// recognised reasons.
        /// </summary>
        public event EventHandler<KickoffEventArgs> KickoffEvent;

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed between the null check and
        /// the call cannot cause a null reference.
        /// </summary>
        private void FireServiceEvent(ServiceStateType serviceState)
        {
            var serviceEvent = ServiceEvent;
            if (null != serviceEvent)
            {
                // The handler call is wrapped in a scope sentinel for the service-state event
                // channel, which is disposed once the handlers return.
                using (new ScopeSentinel(_ScopeChannels.FireServiceStateEvent, true))
                {
                    serviceEvent(this, new ServiceEventArgs(serviceState));
                }
            }
        }

        /// <summary>
        /// Unlike the other raisers, this one does not wrap the handler call in a scope sentinel.
        /// </summary>
        private void FireKickoffReasonEvent(DeviceStatus.KickoffReasonType kickoffReason)
        {
            var kickoffEvent = KickoffEvent;
            if (null != kickoffEvent)
            {
                kickoffEvent(this, new KickoffEventArgs(kickoffReason));
            }
        }
        #endregion

        #region Property Support

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called only by the property setters after they have confirmed the value changed, so
        /// listeners never see a notification for an unchanged value.
        /// </summary>
        private void FirePropertyChanged(string propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (null != propertyChanged)
            {
                using (new ScopeSentinel(_ScopeChannels.FirePropertyChanged, true))
                {
                    propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        #endregion

        /// <summary>
        /// Fires on changes, not on levels: a request that stays the same over many refreshes
        /// raises one event. For example, the sequence PRODUCT_CHANGE, PRODUCT_CHANGE, DISABLED,
        /// PRODUCT_CHANGE raises KICKOFF_PRODUCT_CHANGE twice.
        /// </summary>
        private void UpdateKickoffRequest(ushort newKickoffRequest)
        {
            //  This routine runs on the UI thread as the refresh timer polls for the latest copy of
            //  DeviceStatus shared memory.

            if (newKickoffRequest != _KickoffRequest)
            {
                // Stored before the checks, so a value matching none of the listed reasons is
                // still remembered and raises nothing until the request changes again.
                _KickoffRequest = newKickoffRequest;
                if (_KickoffRequest == Convert.ToUInt16(DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_FROM_ONBOARD_DISPLAY))
                {
                    FireKickoffReasonEvent(DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_FROM_ONBOARD_DISPLAY);
                }
                else
                {
                    if (_KickoffRequest == Convert.ToUInt16(DeviceStatus.KickoffReasonType.KICKOFF_INSPECTION_DIRECTORY))
                    {
                        FireKickoffReasonEvent(DeviceStatus.KickoffReasonType.KICKOFF_INSPECTION_DIRECTORY);
                    }
                    else
                    {
                        if (_KickoffRequest == Convert.ToUInt16(DeviceStatus.KickoffReasonType.KICKOFF_LOG_FULL))
                        {
                            FireKickoffReasonEvent(DeviceStatus.KickoffReasonType.KICKOFF_LOG_FULL);
                        }
                        else
                        {
                            if (_KickoffRequest == Convert.ToUInt16(DeviceStatus.KickoffReasonType.KICKOFF_PERIODIC_LIVE))
                            {
                                FireKickoffReasonEvent(DeviceStatus.KickoffReasonType.KICKOFF_PERIODIC_LIVE);
                            }
                            else
                            {
                                if (_KickoffRequest == Convert.ToUInt16(DeviceStatus.KickoffReasonType.KICKOFF_PERIODIC_LIVE_FAIL))
                                {
                                    FireKickoffReasonEvent(DeviceStatus.KickoffReasonType.KICKOFF_PERIODIC_LIVE_FAIL);
                                }
                                else
                                {
                                    if (_KickoffRequest == Convert.ToUInt16(DeviceStatus.KickoffReasonType.KICKOFF_PERIODIC_LIVE_PASS))
                                    {
                                        FireKickoffReasonEvent(DeviceStatus.KickoffReasonType.KICKOFF_PERIODIC_LIVE_PASS);
                                    }
                                    else
                                    {
                                        if (_KickoffRequest == Convert.ToUInt16(DeviceStatus.KickoffReasonType.KICKOFF_PRODUCT_CHANGE))
                                        {
                                            FireKickoffReasonEvent(DeviceStatus.KickoffReasonType.KICKOFF_PRODUCT_CHANGE);
                                        }
                                        else
                                        {
                                            if (_KickoffRequest == Convert.ToUInt16(DeviceStatus.KickoffReasonType.KICKOFF_PERIODIC_RESULTS_SENDING))
                                            {
                                                FireKickoffReasonEvent(DeviceStatus.KickoffReasonType.KICKOFF_PERIODIC_RESULTS_SENDING);
                                            }
                                            else
                                            {
                                                if (_KickoffRequest == Convert.ToUInt16(DeviceStatus.KickoffReasonType.KICKOFF_MANUAL_TEACH))
                                                {
                                                    FireKickoffReasonEvent(DeviceStatus.KickoffReasonType.KICKOFF_MANUAL_TEACH);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region Service Support

        /// <summary>
        /// The channel status, the port event hookup and the timer are wired here once;
        /// StartService and StopService reuse them on every run.
        /// </summary>
        public LiveDeviceStatusService()
        {
            //  This service is not driven from InspectionModel Sensor Descriptor files, preset
            //  the ChangeSet synch channel bit.
            _DeviceStatusPort.ChannelStatus.SetPreClosed(ServicePortAssignments.ChangeSetSynchChannel);
            // Connection results arrive asynchronously through this handler; it is what moves the
            // service from STARTING to RUNNING.
            _DeviceStatusPort.PortStateEvent += OnPortStateEvent;
            // Wraps the fixed buffer rather than copying it, so stream position zero is always the
            // first byte of the buffer.
            _RefreshMemoryStream = new MemoryStream(_RefreshBuffer);
            _RefreshBinaryReader = new BinaryReader(_RefreshMemoryStream);
            // Milliseconds field of the TimeSpan, giving a 250 ms interval.
            _RefreshTimer.Interval = new TimeSpan(0, 0, 0, 0, LIVE_DEVICE_STATUS_REFRESH_MSEC);
            _RefreshTimer.Stop();
            // The handler stops the timer on entry and restarts it at the end, so ticks never
            // overlap.
            _RefreshTimer.Tick += OnRefreshTimerExpired;
        }

        public void StartThreads()
        {
            _DeviceStatusPort.StartThread();
        }

        public void StopThreads()
        {
            _DeviceStatusPort.StopThread();
        }

        /// <summary>
        /// Only a stopped or aborted service may start; the fields that were never assigned leave a
        /// new service in the first of these states, so it can start straight away.
        /// </summary>
        public void StartService(Sensor sensor)
        {
            using (new ScopeSentinel(_ScopeChannels.Start, true))
            {
                if ((ServiceStateType.SERVICE_ABORTED != ServiceState) && (ServiceStateType.SERVICE_STOPPED != ServiceState))
                {
                    // Records the misuse on the scope channel before throwing, so the failed call
                    // is visible there as well as through the exception.
                    _ScopeChannels.SetStartWhenNotStopped();
                    throw new Exception("LiveDeviceStatusService - attempt to StartService when not stopped");
                }
                if (null == sensor)
                {
                    _ScopeChannels.SetStartWithNullSensor();
                    throw new ArgumentNullException("sensor");
                }
                _Sensor = sensor;
                // Clears any record left over from a previous run before the connection delivers
                // fresh data.
                _DeviceStatus.Reset();
                // Each value is found by path and cast to its expected type; a path that resolves
                // to a different type makes the explicit cast throw InvalidCastException here.
                _InspectionInfoListValue = (InspectionInfoListValue)_Sensor.GetDataValue("Sensor.System.ProductChange.InspectionDirectory");
                _TotalCapturedLogsValue = (Integer32Value)_Sensor.GetDataValue("Sensor.Logs.Info.TotalCaptures");
                _ReadyStateValue = (BooleanValue)_Sensor.GetDataValue("Sensor.System.Status.Ready");
                _SystemErrorStateValue = (BooleanValue)_Sensor.GetDataValue("Sensor.System.Status.SystemError");
                _OnlineStateValue = (BooleanValue)_Sensor.GetDataValue("Sensor.System.Status.OnlineState");
                _TriggerLevelStateValue = (BooleanValue)_Sensor.GetDataValue("Sensor.IO.TriggerLevel");
                _DIO1Status = (EnumerationValue)_Sensor.GetDataValue("Sensor.IO.Discretes.DIO_1.Status");
                _DIO2Status = (EnumerationValue)_Sensor.GetDataValue("Sensor.IO.Discretes.DIO_2.Status");
                _DIO3Status = (EnumerationValue)_Sensor.GetDataValue("Sensor.IO.Discretes.DIO_3.Status");
                _DIO4Status = (EnumerationValue)_Sensor.GetDataValue("Sensor.IO.Discretes.DIO_4.Status");
                _DIO5Status = (EnumerationValue)_Sensor.GetDataValue("Sensor.IO.Discretes.DIO_5.Status");
                // These go through the property setters, so listeners are notified only for the
                // values that were still set from a previous run.
                ActivateInspectionPending = false;
                RemoteTeachLatched = false;
                // ActiveInspectionSlotNumber, OnlineState, the packet rates, the retransmit
                // warning, the FTP status and the custom string are not reset here and keep their
                // last values until the first record arrives.
                LiveInspectionsStarted = 0;
                LiveInspectionsFinished = 0;
                ActiveFrameNumber = 0;
                InspectionRatePerSecond = 0;
                TrainingPatternPending = false;
                ApplyingChangesPending = false;
                UntriggeredChangesPending = false;
                UntriggeredInspectionPending = false;
                InspectionLogFull = false;
                // Zeroing the backing field directly raises no TotalUpdates notification, but it
                // makes the next update seed the packet baselines and restart the rate stopwatch.
                _TotalUpdates = 0;
                _PreviousRXPackets = 0;
                _PreviousTXPackets = 0;
                _PreviousRTXPackets = 0;
                _RTXPacketsWarningCount = 0;
                // Must be set before OpenConnection, because OnPortStateEvent closes any
                // connection that completes while the service is not STARTING.
                ServiceState = ServiceStateType.SERVICE_STARTING;
                // Connects to the sensor's IP address on the live status port, with the shared
                // connect timeout.
                _DeviceStatusPort.OpenConnection(sensor.Descriptor.IPAddress.Text, ServicePortAssignments.LiveDeviceStatusChannel, ChannelConstants.CONNECT_TIMED_OUT_MSEC);
                // Set after the connection is requested; the setter raises a notification only if
                // the previous run left a different state.
                CalibrationState = DeviceStatus.SensorCalibrationState.CALIBRATION_STATE_INACTIVE;
            }
        }

        /// <summary>
        /// Also called by OnPortStateEvent with isAborted true when the connection fails, is lost
        /// or is aborted.
        /// </summary>
        public void StopService(bool isAborted = false)
        {
            using (new ScopeSentinel(_ScopeChannels.Stop, true))
            {
                // Cleared first so no tick and no later connection event can restart the timer. A
                // caller must set RefreshEnabled again after the next start to resume polling.
                _RefreshEnabled = false;
                _RefreshTimer.Stop();
                if (isAborted)
                {
                    _ScopeChannels.Aborted.PulseHigh();
                }
                // Stopping a service that is neither starting nor running only records the misuse
                // on the scope channel and changes nothing else.
                if ((ServiceStateType.SERVICE_STARTING != ServiceState) && (ServiceStateType.SERVICE_RUNNING != ServiceState))
                {
                    _ScopeChannels.SetStopWhenNotRunning();
                }
                else
                {
                    if (ServiceStateType.SERVICE_SHUTTING_DOWN == ServiceState)
                    {
                        _ScopeChannels.SetStopWhenAlreadyStopping();
                    }
                    else
                    {
                        // Raises the SHUTTING_DOWN service event before the references are dropped
                        // and the connection is closed.
                        ServiceState = ServiceStateType.SERVICE_SHUTTING_DOWN;
                        //  Null out all the values we registered with on the Sensor object.
                        _InspectionInfoListValue = null;
                        // Clearing these is only safe because the timer is already stopped;
                        // OnDeviceStatusValueUpdated dereferences them without null checks.
                        _TotalCapturedLogsValue = null;
                        _ReadyStateValue = null;
                        _SystemErrorStateValue = null;
                        _OnlineStateValue = null;
                        _TriggerLevelStateValue = null;
                        _DIO1Status = null;
                        _DIO2Status = null;
                        _DIO3Status = null;
                        _DIO4Status = null;
                        _DIO5Status = null;
                        _Sensor = null;
                        // The connection is closed only if it exists; a start whose connect is
                        // still pending is caught instead in OnPortStateEvent, which closes a late
                        // connection when the state is no longer STARTING.
                        if (_DeviceStatusPort.IsConnected)
                        {
                            _DeviceStatusPort.CloseConnection(true);
                        }
                        // Both end states satisfy the guard in StartService, so the service can be
                        // restarted either way.
                        ServiceState = (isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED);
                        _ScopeChannels.Running.State = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only CONNECTED and the three failure events are acted on; any other channel state is
        /// ignored.
        /// </summary>
        private void OnPortStateEvent(object sender, ChannelStateEventArgs e)
        {
            if (ChannelStateType.CONNECTED == e.EventType)
            {
                //  Connection completed change the state to running unless it was aborted.
                if (ServiceStateType.SERVICE_STARTING != ServiceState)
                {
                    // The service was stopped or aborted while connecting, so the late connection
                    // is closed at once and the state is left as it is.
                    _DeviceStatusPort.CloseConnection(true);
                    return;
                }
                _ScopeChannels.Running.State = true;
                // The timer starts only if refresh was enabled beforehand; otherwise it starts
                // later through the RefreshEnabled setter.
                if (_RefreshEnabled)
                {
                    _RefreshTimer.Start();
                }
                // Set after the timer starts, so ServiceEvent handlers for RUNNING see a service
                // that is already refreshing when refresh is enabled.
                ServiceState = ServiceStateType.SERVICE_RUNNING;
            }
            else
            {
                if ((ChannelStateType.CONNECTING_FAILED == e.EventType) || (ChannelStateType.CONNECTION_LOST == e.EventType) || (ChannelStateType.CONNECTION_ABORTED == e.EventType))
                {
                    // Ends as SERVICE_ABORTED. When the service is not starting or running,
                    // StopService only records the misuse on the scope channel.
                    StopService(true);
                }
            }
        }

        /// <summary>
        /// Status of the live status channel, including the ChangeSet synch bit preset in the
        /// constructor.
        /// </summary>
        public ChannelStatus ChannelStatus
        {
            get
            {
                return _DeviceStatusPort.ChannelStatus;
            }
        }
        #endregion

        #region Live Device Status Refresh Support

        /// <summary>
        /// Write-only switch for polling. Setting the current value does nothing; a real change
        /// always stops the timer, and enabling starts it again with a full 250 ms interval.
        /// </summary>
        public bool RefreshEnabled
        {
            set
            {
                if (value != _RefreshEnabled)
                {
                    _RefreshEnabled = value;
                    _RefreshTimer.Stop();
                    if (_RefreshEnabled)
                    {
                        _RefreshTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Each tick stops the timer, takes at most one status record and restarts the timer. When
        /// refresh is disabled it returns early and leaves the timer stopped.
        /// </summary>
        private void OnRefreshTimerExpired(object sender, EventArgs e)
        {
            using (new ScopeSentinel(Scope.Timers.LiveDeviceStatusRefreshTimer, true))
            {
                //  Pull the queued whole buffer updates as fast as they come until we have the 
                //  the queue empty, needed servicing it.
                bool incompleteBufferSeen;
                int incompleteIndex = 0;
                incompleteBufferSeen = false;
                // Stopped on entry so the interval restarts only after processing finishes.
                _RefreshTimer.Stop();
                if (!_RefreshEnabled)
                {
                    return;
                }
                //  Copy the latest device status if any to the refresh buffer
                if (_DeviceStatusPort.CopyCachedBuffer(_RefreshBuffer, MAX_REFRESH_BUFFER_SIZE_BYTES, _RefreshBufferByteCount, out incompleteIndex, out incompleteBufferSeen))
                {
                    // The returned incomplete index becomes the byte count passed on the next
                    // tick.
                    _RefreshBufferByteCount = incompleteIndex;
                    // A record still in progress is not parsed; the tick only remembers how far it
                    // got.
                    if (!incompleteBufferSeen)
                    {
                        // Rewound because the reader shares the buffer, and its position from the
                        // previous parse would otherwise start mid-record.
                        _RefreshBinaryReader.BaseStream.Position = 0;
                        // FromStream fills _DeviceStatus; the derived properties are updated only
                        // when it reports success, so a bad record leaves the last published
                        // values in place.
                        if (_DeviceStatus.FromStream(_RefreshBinaryReader, _RefreshBufferByteCount))
                        {
                            //  Update the new device status indicators
                            _RefreshBinaryReader.BaseStream.Position = 0;
                            // Rewound again because FromStream advanced the shared stream; the
                            // update method reads the same bytes a second time from the start.
                            OnDeviceStatusValueUpdated(_RefreshBinaryReader, _RefreshBufferByteCount);
                        }
                    }
                }
                // Not reached on the early return above, which is how disabling refresh keeps the
                // timer stopped.
                _RefreshTimer.Start();
            }
        }

        /// <summary>
        /// Every published property below follows the same pattern: a public getter and a private
        /// setter that writes and notifies only when the value actually changes.
        /// </summary>
        public bool ActivateInspectionPending
        {
            get
            {
                return _ActivateInspectionPending;
            }
            private set
            {
                if (_ActivateInspectionPending != value)
                {
                    _ActivateInspectionPending = value;
                    FirePropertyChanged("ActivateInspectionPending");
                }
            }
        }

        public bool RemoteTeachLatched
        {
            get
            {
                return _RemoteTeachLatched;
            }
            private set
            {
                if (_RemoteTeachLatched != value)
                {
                    _RemoteTeachLatched = value;
                    FirePropertyChanged("RemoteTeachLatched");
                }
            }
        }

        public bool OnlineState
        {
            get
            {
                return _OnlineState;
            }
            private set
            {
                if (_OnlineState != value)
                {
                    _OnlineState = value;
                    FirePropertyChanged("OnlineState");
                }
            }
        }

        public bool TrainingPatternPending
        {
            get
            {
                return _TrainingPatternPending;
            }
            private set
            {
                if (_TrainingPatternPending != value)
                {
                    _TrainingPatternPending = value;
                    FirePropertyChanged("TrainingPatternPending");
                }
            }
        }

        public bool ApplyingChangesPending
        {
            get
            {
                return _ApplyingChangesPending;
            }
            private set
            {
                if (_ApplyingChangesPending != value)
                {
                    _ApplyingChangesPending = value;
                    FirePropertyChanged("ApplyingChangesPending");
                }
            }
        }

        public bool UntriggeredChangesPending
        {
            get
            {
                return _UntriggeredChangesPending;
            }
            private set
            {
                if (_UntriggeredChangesPending != value)
                {
                    _UntriggeredChangesPending = value;
                    FirePropertyChanged("UntriggeredChangesPending");
                }
            }
        }

        public bool UntriggeredInspectionPending
        {
            get
            {
                return _UntriggeredInspectionPending;
            }
            private set
            {
                if (_UntriggeredInspectionPending != value)
                {
                    _UntriggeredInspectionPending = value;
                    FirePropertyChanged("UntriggeredInspectionPending");
                }
            }
        }

        public bool InspectionLogFull
        {
            get
            {
                return _InspectionLogFull;
            }
            private set
            {
                if (_InspectionLogFull != value)
                {
                    _InspectionLogFull = value;
                    FirePropertyChanged("InspectionLogFull");
                }
            }
        }

        public uint LiveInspectionsStarted
        {
            get
            {
                return _LiveInspectionsStarted;
            }
            private set
            {
                if (_LiveInspectionsStarted != value)
                {
                    _LiveInspectionsStarted = value;
                    FirePropertyChanged("LiveInspectionsStarted");
                }
            }
        }

        public uint LiveInspectionsFinished
        {
            get
            {
                return _LiveInspectionsFinished;
            }
            private set
            {
                if (_LiveInspectionsFinished != value)
                {
                    _LiveInspectionsFinished = value;
                    FirePropertyChanged("LiveInspectionsFinished");
                }
            }
        }

        public uint ActiveFrameNumber
        {
            get
            {
                return _ActiveFrameNumber;
            }
            private set
            {
                if (_ActiveFrameNumber != value)
                {
                    _ActiveFrameNumber = value;
                    FirePropertyChanged("ActiveFrameNumber");
                }
            }
        }

        public uint ActiveInspectionSlotNumber
        {
            get
            {
                return _ActiveInspectionSlotNumber;
            }
            private set
            {
                if (_ActiveInspectionSlotNumber != value)
                {
                    _ActiveInspectionSlotNumber = value;
                    FirePropertyChanged("ActiveInspectionSlotNumber");
                }
            }
        }

        /// <summary>
        /// Compared with exact float equality, so any difference in the reported rate raises a
        /// notification.
        /// </summary>
        public float InspectionRatePerSecond
        {
            get
            {
                return _InspectionRatePerSecond;
            }
            private set
            {
                if (_InspectionRatePerSecond != value)
                {
                    _InspectionRatePerSecond = value;
                    FirePropertyChanged("InspectionRatePerSecond");
                }
            }
        }

        /// <summary>
        /// Raises ServiceEvent rather than PropertyChanged, so binding to ServiceState through
        /// PropertyChanged receives no updates.
        /// </summary>
        public ServiceStateType ServiceState
        {
            get
            {
                return _ServiceState;
            }
            private set
            {
                if (_ServiceState != value)
                {
                    _ServiceState = value;
                    FireServiceEvent(_ServiceState);
                }
            }
        }

        public uint RXPacketsPerSecond
        {
            get
            {
                return _RXPacketsPerSecond;
            }
            private set
            {
                if (_RXPacketsPerSecond != value)
                {
                    _RXPacketsPerSecond = value;
                    FirePropertyChanged("RXPacketsPerSecond");
                }
            }
        }

        public uint TXPacketsPerSecond
        {
            get
            {
                return _TXPacketsPerSecond;
            }
            private set
            {
                if (_TXPacketsPerSecond != value)
                {
                    _TXPacketsPerSecond = value;
                    FirePropertyChanged("TXPacketsPerSecond");
                }
            }
        }

        public uint RTXPacketsPerSecond
        {
            get
            {
                return _RTXPacketsPerSecond;
            }
            private set
            {
                if (_RTXPacketsPerSecond != value)
                {
                    _RTXPacketsPerSecond = value;
                    FirePropertyChanged("RTXPacketsPerSecond");
                }
            }
        }

        /// <summary>
        /// Holds retransmitted packets as a percentage of sent packets, 0 to 100 for ordinary
        /// traffic, and exactly 100.0 when nothing was sent in the window.
        /// </summary>
        public double RTXPacketsPercent
        {
            get
            {
                return _RTXPacketsPercent;
            }
            private set
            {
                if (_RTXPacketsPercent != value)
                {
                    _RTXPacketsPercent = value;
                    FirePropertyChanged("RTXPacketsPercent");
                }
            }
        }

        public bool RTXPacketsWarning
        {
            get
            {
                return _RTXPacketsWarning;
            }
            private set
            {
                if (_RTXPacketsWarning != value)
                {
                    _RTXPacketsWarning = value;
                    FirePropertyChanged("RTXPacketsWarning");
                }
            }
        }

        /// <summary>
        /// Incremented once for each fully parsed record; reset to zero on start without a
        /// notification.
        /// </summary>
        public uint TotalUpdates
        {
            get
            {
                return _TotalUpdates;
            }
            private set
            {
                if (value != _TotalUpdates)
                {
                    _TotalUpdates = value;
                    FirePropertyChanged("TotalUpdates");
                }
            }
        }

        /// <summary>
        /// Returns the live instance that each refresh overwrites, so a caller that holds it sees
        /// later records replace earlier ones.
        /// </summary>
        public DeviceStatus RawDeviceStatus
        {
            get
            {
                return _DeviceStatus;
            }
        }

        public DeviceStatus.FTPConnectionStatusType FTPConnectionStatus
        {
            get
            {
                return _FTPConnectionStatus;
            }
            private set
            {
                if (_FTPConnectionStatus != value)
                {
                    _FTPConnectionStatus = value;
                    FirePropertyChanged("FTPConnectionStatus");
                }
            }
        }

        /// <summary>
        /// String inequality compares content, so rebuilding an identical string each tick raises
        /// no notification.
        /// </summary>
        public string IndustrialProtocolCustomString
        {
            get
            {
                return _IndustrialProtocolCustomString;
            }
            private set
            {
                if (_IndustrialProtocolCustomString != value)
                {
                    _IndustrialProtocolCustomString = value;
                    FirePropertyChanged("IndustrialProtocolCustomString");
                }
            }
        }

        public DeviceStatus.SensorCalibrationState CalibrationState
        {
            get
            {
                return _CalibrationState;
            }
            private set
            {
                if (_CalibrationState != value)
                {
                    _CalibrationState = value;
                    FirePropertyChanged("CalibrationState");
                }
            }
        }

        /// <summary>
        /// Reads the fixed-layout device fields straight from the shared reader and pushes them
        /// into the sensor data values. The remaining fields are copied from the already parsed
        /// _DeviceStatus into the published properties. Along the way it updates the packet-rate
        /// window and passes the kickoff request on. Because it dereferences the sensor values
        /// without checks, it must only run between StartService and StopService.
        /// </summary>
        private void OnDeviceStatusValueUpdated(BinaryReader reader, int streamLengthBytes)
        {
            // Only true for the first record after a start (the field is unsigned). The current
            // totals become the baselines, so the first rate window measures growth from here
            // rather than from the device's lifetime totals.
            if (_TotalUpdates <= 0)
            {
                _PreviousRXPackets = _DeviceStatus.EthernetTotalPacketsReceived;
                _PreviousTXPackets = _DeviceStatus.EthernetTotalPacketsSent;
                _PreviousRTXPackets = _DeviceStatus.EthernetTotalPacketsReTransmitted;
                _RTXPacketsWarningCount = 0;
                _UpdateRateStopWatch.Restart();
            }
            // The five DIO blocks are skipped: each is a 2-byte status, a 2-byte enable status and
            // a 12-byte pulse rate, read as three 32-bit words. That is 16 bytes per block and 80
            // bytes in all before the capture total.
            reader.BaseStream.Position = 0;
            /*        DiscreteIOStatusType   DIO1Status; */
            reader.ReadUInt16();
            /*        EnumerationValueType   DIO1onEnableStatus; */
            reader.ReadUInt16();
            /*        DoubleValueType        MaxDIO1ActivePulseRate; */
            reader.ReadUInt32();
            // Second and third of the three 32-bit words making up the 12-byte pulse rate.
            reader.ReadUInt32();
            reader.ReadUInt32();
            /*        DiscreteIOStatusType   DIO2Status; */
            reader.ReadUInt16();
            /*        EnumerationValueType   DIO2onEnableStatus; */
            reader.ReadUInt16();
            /*        DoubleValueType        MaxDIO2ActivePulseRate; */
            reader.ReadUInt32();
            reader.ReadUInt32();
            reader.ReadUInt32();
            /*        DiscreteIOStatusType   DIO3Status; */
            reader.ReadUInt16();
            /*        EnumerationValueType   DIO3onEnableStatus; */
            reader.ReadUInt16();
            /*        DoubleValueType        MaxDIO3ActivePulseRate; */
            reader.ReadUInt32();
            reader.ReadUInt32();
            reader.ReadUInt32();
            /*        DiscreteIOStatusType   DIO4Status; */
            reader.ReadUInt16(); 
            /*        EnumerationValueType   DIO4onEnableStatus; */
            reader.ReadUInt16();
            /*        DoubleValueType        MaxDIO4ActivePulseRate; */
            reader.ReadUInt32();
            reader.ReadUInt32();
            reader.ReadUInt32();
            /*        DiscreteIOStatusType   DIO5Status; */
            reader.ReadUInt16();
            /*        EnumerationValueType   DIO5onEnableStatus; */
            reader.ReadUInt16();
            /*        DoubleValueType        MaxDIO5ActivePulseRate; */
            reader.ReadUInt32();
            reader.ReadUInt32();
            // The capture total that follows is handed to its data value as a 4-byte field; the
            // FTP error count after it is read and discarded.
            reader.ReadUInt32();
            /*        Integer32ValueType     TotalCapturedLogs; */
            _TotalCapturedLogsValue.InjectValueFromStream(reader, 4, true);
            /*        uint32_t  FTPErrorCount; */
            reader.ReadUInt32();
            /*        BooleanValueType       ReadyState; */
            ushort tempUshort = reader.ReadUInt16();
            // Any nonzero 16-bit word counts as true; the same rule applies to the next three
            // booleans.
            _ReadyStateValue.InjectActualValue(tempUshort != 0);
            /*        BooleanValueType       SystemErrorState; */
            tempUshort = reader.ReadUInt16();
            _SystemErrorStateValue.InjectActualValue(tempUshort != 0);
            /*        BooleanValueType       OnlineState */
            tempUshort = reader.ReadUInt16();
            _OnlineStateValue.InjectActualValue(tempUshort != 0);
            /*        BooleanValueType       TriggerLevelState; */
            tempUshort = reader.ReadUInt16();
            _TriggerLevelStateValue.InjectActualValue(tempUshort != 0);
            /*        DigitalOutputBankType  DigitalOutputs; - no unique data for refresh to be processes. */
            reader.ReadUInt16();
            /* read all the discrete I/O status values */
            byte[] tempBytes = new byte[20];
            // Number of DIO status words that follow; they are decoded only when exactly five are
            // present.
            ushort tempCount = reader.ReadUInt16();
            // With any other count the DIO data values keep their previous values and the status
            // words are not read. This does not disturb the rest of the method, because nothing
            // after this point reads from the shared reader.
            if (tempCount == 5)
            {
                // A 20-byte scratch buffer, five 4-byte slots, repacks the 16-bit words into the
                // 4-byte form the data values are injected from.
                BinaryWriter tempWriter = new BinaryWriter(new MemoryStream(tempBytes));
                for (int dioIndex = 0; dioIndex < tempCount; dioIndex++)
                {
                    tempUshort = reader.ReadUInt16();
                    // Widened to a 32-bit int, which BinaryWriter writes little-endian. For
                    // example, a status word of 3 becomes the bytes 03 00 00 00 in its slot.
                    tempWriter.Write((int)tempUshort);
                }
                // A fresh reader over the scratch buffer, so each injection below takes the next
                // 4-byte slot in DIO order 1 to 5.
                BinaryReader tempReader = new BinaryReader(new MemoryStream(tempBytes));
                _DIO1Status.InjectValueFromStream(tempReader, 4, true);
                _DIO2Status.InjectValueFromStream(tempReader, 4, true);
                _DIO3Status.InjectValueFromStream(tempReader, 4, true);
                _DIO4Status.InjectValueFromStream(tempReader, 4, true);
                _DIO5Status.InjectValueFromStream(tempReader, 4, true);
            }
            /*        bool               ActivateInspectionPending; */
            ActivateInspectionPending = _DeviceStatus.ActivateInspectionPending != 0;
            /*        bool               RemoteTeachLatched; */
            RemoteTeachLatched = _DeviceStatus.RemoteTeachLatched != 0;
            /*        bool               InspectionLogFull; */
            InspectionLogFull = _DeviceStatus.InspectionLogFull != 0;
            /*        bool               TrainingPatternPending; */
            TrainingPatternPending = _DeviceStatus.TrainingPatternPending != 0;
            /*        bool               ApplyingChangesPending; */
            ApplyingChangesPending = _DeviceStatus.ApplyingChangesPending != 0;
            /*        bool               UntriggeredChangesPending; */
            UntriggeredChangesPending = _DeviceStatus.UntriggeredChangesPending != 0;
            /*        bool               UntriggeredInspectionPending; */
            UntriggeredInspectionPending = _DeviceStatus.UntriggeredInspectionPending != 0;
            /*        bool               OnlineState; */
            OnlineState = _DeviceStatus.OnlineState != 0;
            /*        uint32_t           LiveInspectionsStarted; */
            LiveInspectionsStarted = _DeviceStatus.LiveInspectionsStarted;
            /*        uint32_t           LiveInspectionsFinished; */
            LiveInspectionsFinished = _DeviceStatus.LiveInspectionsFinished;
            /*        uint32_t           ActiveInspectionSlotNumber; */
            ActiveInspectionSlotNumber = _DeviceStatus.ActiveInspectionSlotNumber;
            /*        uint32_t           ActiveFrameNumber; */
            ActiveFrameNumber = _DeviceStatus.ActiveFrameNumber;
            /*        float              InspectionRatePerSecond; */
            InspectionRatePerSecond = _DeviceStatus.InspectionRatePerSecond;
            /*        FTPConnectionStatusType FTPConnectionStatus; */
            FTPConnectionStatus = (DeviceStatus.FTPConnectionStatusType) _DeviceStatus.FTPConnectionStatus;
            /*        SensorCalibrationState CalibrationState */
            CalibrationState = (DeviceStatus.SensorCalibrationState)_DeviceStatus.CalibrationState;
            /*        char               IndustrialProtocolCustomString[INDUSTRIAL_PROTOCOL_CUSTOM_STRING_MAX_LENGTH + 1] */
            _IECustomStringBuilder.Clear();
            // Takes characters up to the first zero element, or the whole array when no zero is
            // present. For example, elements 'A', 'B', 0, 'X' give "AB".
            for (int customStringIndex = 0; customStringIndex < _DeviceStatus.IndustrialProtocolCustomString.Length; customStringIndex++)
            {
                if (_DeviceStatus.IndustrialProtocolCustomString[customStringIndex] == 0)
                {
                    break;
                }
                _IECustomStringBuilder.Append(Convert.ToChar(_DeviceStatus.IndustrialProtocolCustomString[customStringIndex]));
            }
            // Published only when the text differs from the last value, so an unchanged string
            // sent on every tick raises no notification.
            IndustrialProtocolCustomString = _IECustomStringBuilder.ToString();
            //  If the InspectionDirectoryChangeCount has changed and we have a Pull Request on the 
            //  inspection directory then signal it.
            if (_PreviousInspectionDirectoryChangeCount != _DeviceStatus.InspectionDirectoryChangeCount)
            {
                // The new count is remembered even when no pull is pending, so a request made
                // later waits for the next change of count.
                _PreviousInspectionDirectoryChangeCount = _DeviceStatus.InspectionDirectoryChangeCount;
                // The directory is fetched from the server only when a request for it is
                // outstanding.
                if (_InspectionInfoListValue.IsRequestPending)
                {
                    _InspectionInfoListValue.PullValueFromServer();
                }
            }
            //  Every second of time that has passed since the last update has occurred compute the number of 
            //  packets per second sent, received and re-transmitted.
            if (_UpdateRateStopWatch.ElapsedMilliseconds > 1000)
            {
                // Read once so all three rates divide by the same window length. With the 250 ms
                // timer, a window usually closes after about five updates, at a little over one
                // second.
                long elapsedMilliseconds = _UpdateRateStopWatch.ElapsedMilliseconds;
                // Counter growth divided by elapsed seconds and rounded to a whole number. For
                // example, RX rising from 10000 to 12500 over 1250 ms gives 2500 / 1.25 = 2000
                // packets per second.
                RXPacketsPerSecond = Convert.ToUInt32(Convert.ToDouble(_DeviceStatus.EthernetTotalPacketsReceived - _PreviousRXPackets) / (elapsedMilliseconds / 1000.0));
                TXPacketsPerSecond = Convert.ToUInt32(Convert.ToDouble(_DeviceStatus.EthernetTotalPacketsSent - _PreviousTXPackets) / (elapsedMilliseconds / 1000.0));
                RTXPacketsPerSecond = Convert.ToUInt32(Convert.ToDouble(_DeviceStatus.EthernetTotalPacketsReTransmitted - _PreviousRTXPackets) / (elapsedMilliseconds / 1000.0));
                if (TXPacketsPerSecond > 0)
                {
                    // Uses the rounded per-second rates. For example, 5 retransmits against 1000
                    // sent gives 500 / 1000 = 0.5 percent, which is above the 0.30 limit.
                    RTXPacketsPercent = Convert.ToDouble(RTXPacketsPerSecond * 100) / Convert.ToDouble(TXPacketsPerSecond);
                }
                else
                {
                    // With no packets sent, the percentage is forced to 100, which exceeds the
                    // limit and counts toward the warning.
                    RTXPacketsPercent = 100.0;
                }
                // The current totals become the baselines of the next window, so each window
                // measures only its own growth.
                _PreviousRXPackets = _DeviceStatus.EthernetTotalPacketsReceived;
                _PreviousTXPackets = _DeviceStatus.EthernetTotalPacketsSent;
                _PreviousRTXPackets = _DeviceStatus.EthernetTotalPacketsReTransmitted;
                // At exactly 0.30, for example 3 retransmits per 1000 sent, the check is not met,
                // and the count and the warning are cleared.
                if (RTXPacketsPercent > ETHERNET_RTX_PACKETS_WARNING_LIMIT_PERCENT)
                {
                    // Two windows in a row above the limit raise the warning. It then stays raised
                    // through further bad windows and clears only when a window falls back to the
                    // limit or below.
                    _RTXPacketsWarningCount += 1;
                    if (_RTXPacketsWarningCount >= ETHERNET_RTX_PACKETS_WARNING_COUNT_THRESHOLD)
                    {
                        RTXPacketsWarning = true;
                    }
                }
                else
                {
                    _RTXPacketsWarningCount = 0;
                    RTXPacketsWarning = false;
                }
                // Restarted only after a rate computation, so the window keeps growing across
                // updates until it passes one second.
                _UpdateRateStopWatch.Restart();
            }
            // Goes through the setter, so every processed record raises a TotalUpdates
            // notification, and the first one ends the baseline seeding.
            TotalUpdates += 1;

            // Handled last, so kickoff handlers see the properties already updated from this
            // record.
            UpdateKickoffRequest(this._DeviceStatus.KickoffRequest);
        }
        #endregion
    } // end class LiveDeviceStatusService
} // end namespace BelveTor.Services
