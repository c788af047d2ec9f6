/*
 * Manages one sensor session. It holds the value objects that mirror device settings, commands and
 * status, raises the session's inspection and change-set events, and drives startup and failure
 * handling. Startup runs as a chain of sub-services. A command-channel CONNECTED event starts the
 * device dictionary service, and its DICTIONARY_AVAILABLE event stops it and starts the layout
 * dictionary service. From the change set capture service onward, each sub-service reporting
 * SERVICE_RUNNING starts the next one, and the background inspection capture service, the last in
 * the chain, puts the session into SERVICE_RUNNING. A failure during startup stops the whole
 * session, while a failure after startup only raises a service-failure notification.
 */
using System;
using System.Collections.Generic;
using BelveTor.Model;
using BelveTor.Model.DataExport;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Layouts;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.UserProfiles;
using BelveTor.Model.Values;
using log4net;

namespace BelveTor.Services
{
    public partial class VESessionService : SessionService, ISensorController, IInspectionNotifier
    {
        public BelveTor.Model.Values.BooleanValue IsUserProfileEnabled { get; set; }
        /// <summary>
        /// Read-only access to the same object held in _UserProfileValue, so callers can read or
        /// bind to its value but cannot swap the object itself.
        /// </summary>
        public BelveTor.Model.Values.ByteArrayValue UserProfileValue { get { return _UserProfileValue; } }

        #region Private Services
        /// <summary>
        /// The first link of the startup chain. OnCommandPortStateEvent starts it on CONNECTED, and
        /// OnDeviceDictionaryEvent stops it once a dictionary arrives.
        /// </summary>
        readonly DeviceDictionaryService _DeviceDictionaryService;
        /// <summary>
        /// Started by OnDeviceDictionaryEvent right after the device dictionary is stored.
        /// OnServiceEvent ignores its SERVICE_RUNNING report.
        /// </summary>
        readonly LayoutDictionaryService _LayoutDictionaryService;
        /// <summary>
        /// One of the three sub-services whose SERVICE_RUNNING report OnServiceEvent deliberately
        /// ignores, because no chain step follows it there.
        /// </summary>
        readonly RequestHandlerService _RequestHandlerService;
        #endregion Private Services

        #region Public Services

        #endregion Public Services

        #region Private Members
        private ImageLoader _ImageLoader;

        /// <summary>
        /// Filled only by the DICTIONARY_AVAILABLE branch of OnDeviceDictionaryEvent. Until that
        /// event arrives, it holds whatever it was initialised to elsewhere.
        /// </summary>
        private BelveTor.Model.Dictionary.DeviceDictionary _DeviceDictionary;

        private LayoutDictionary _LayoutDictionary;

        private uint _LastChangeSetIndex;

        private uint _InspectionDirectoryChangeCount;

        private uint _ActiveInspectionCRC;

        private uint _ActiveInspectionSlotNumber;

        private double _InspectedFramesPerSecond;

        private double _PublishedFramesPerSecond;

        private double _RenderThreadFramesPerSecond;

        private double _UIThreadFramesPerSecond;

        private int _UIThreadRefreshMinMsec;

        private int _UIThreadRefreshMaxMsec;

        private int _UIThreadRefreshAvgMsec;

        private CommandValue _TriggerImmediateCommandValue;

        private CommandValue _TeachCommandValue;

        private CommandValue _BarcodeAutoLearnCommandValue;

        private CommandValue _ProductChangeByNameCommandValue;

        private CommandValue _ProductChangeByNumberCommandValue;

        private CommandValue _ReleaseFrameCommandValue;

        private CommandValue _InspectionLogsPauseCommandValue;

        private CommandValue _InspectionLogsPublishCommandValue;

        private CommandValue _InspectionLogsAbortPublishCommandValue;

        private CommandValue _InspectionLogsFlushCommandValue;

        private Integer32Value _InspectionLogsTotalCapturedValue;

        private EnumerationValue _InspectionLogsQueueModeValue;
        private EnumerationValue _InspectionLogsCollectionFilterValue;
        private Uint16Value _InspectionLogsCollectSlotNumberValue;
        private EnumerationValue _InspectionLogsCaptureLimit;

        private InspectionInfoListValue _InspectionDirectoryValue;

        private StringValue _InspectionNameValue;

        private Integer32Value _InspectionNumberValue;

        private BelveTor.Model.Values.CommandValue _InspectionResultsResetCommandValue;

        private StringValue _ModelNumberValue;

        #region Tool Management
        private BelveTor.Model.Values.CommandValue _AddInspectionCommandValue;

        private BelveTor.Model.Values.CommandValue _AddNewInspectionCommandValue;

        private BelveTor.Model.Values.CommandValue _RemoveInspectionCommandValue;

        private BelveTor.Model.Values.CommandValue _DownloadInspectionCommandValue;

        private BelveTor.Model.Values.CommandValue _CopyInspectionCommandValue;

        private BelveTor.Model.Values.CommandValue _MoveInspectionCommandValue;

        private BelveTor.Model.Values.CommandValue _RenameInspectionCommandValue;

        private BelveTor.Model.Values.Integer32Value _StartupInspectionNumberValue;

        private EnumListValue _AvailableToolListValue;

        private BelveTor.Model.Values.CommandValue _AddToolCommandValue;

        private BelveTor.Model.Values.CommandValue _RemoveToolCommandValue;

        private BelveTor.Model.Values.CommandValue _RemoveAllToolsFromCommandValue;

        private BelveTor.Model.Values.CommandValue _CopyToolCommandValue;

        private BelveTor.Model.Values.CommandValue _MoveToolCommandValue;

        private bool _IsMaxToolsReached;

        #endregion

        private StringValue _SeriesIDValue;
        private StringValue _FamilyIDValue;
        private StringValue _SerialNumberValue;
        private Uint32Value _PlatformNumericIdValue;        
        private Uint32Value _PlatformVersionValue;        
        private ByteArrayValue _CompatiblePlatformsValue;
        private CompatiblePlatformAndVersionInfo _CompatiblePlatformInfo;

        private Integer32Value _BootCountValue;

        private Uint32Value _globalCRCValue;

        private Integer32Value _HourCountValue;

        private CommandValue _ResetSystemDebugLogCommandValue;

        private BooleanValue _EnableDebugInfoLogsValue;

        private BooleanValue _EnableDebugErrorLogsValue;

        private BooleanValue _SystemErrorValue;

        private CommandValue _RebootSensorCommandValue;

        /// <summary>
        /// The completion callback kept alongside the reboot command, so the action to run can be
        /// stored when the command is issued and invoked once the request finishes.
        /// </summary>
        private Action _RebootSensorCompletionAction;

        private CommandValue _ClearSystemErrorCommandValue;

        private TimeStampValue _UptimeValue;

        private CommandValue _ConfigurationResetCommandValue;

        /// <summary>
        /// The completion callback for the configuration reset command, kept as a field so it
        /// outlives the call that issues the command.
        /// </summary>
        private Action _ConfigurationResetCompletionAction;

        private CommandValue _SetReferenceAnchorCommandValue;

        private CommandValue _StartAutoExposureCommandValue;

        private CommandValue _AbortAutoExposureCommandValue;

        private CommandValue _UndoAutoExposureCommandValue;

        private StringValue _NameValue;

        private StringValue _FirmwareVersionValue;

        private StringValue _BuildNumberValue;

        private StringValue _ReleaseTypeValue;

        private StringValue _ReleaseLabelValue;

        private StringValue _IPAddressValue;

        private StringValue _MACAddressValue;

        private StringValue _SubnetMaskValue;

        private StringValue _GatewayValue;

        private EnumerationValue _MaxNegotiationSpeedValue;

        private EnumListValue _AllowedMaxNegotiationSpeedListValue;

        private EnumerationValue _CurrentNegotiationSpeedValue;

        private Integer32Value _VMBandwidthLimit;

        private CommandValue _UpdateEthernetSettingsCommandValue;

        /// <summary>
        /// The completion callback stored for the Ethernet settings update command, in the same way
        /// as the reboot and reset actions.
        /// </summary>
        private Action _EthernetSettingsCompletionAction;

        private DIO_DefinitionValue _DIO1Definition;

        private DIO_DefinitionValue _DIO2Definition;

        private DIO_DefinitionValue _DIO3Definition;

        private DIO_DefinitionValue _DIO4Definition;

        private DIO_DefinitionValue _DIO5Definition;

        private Integer16Value _DIO1Pin;

        private Integer16Value _DIO2Pin;

        private Integer16Value _DIO3Pin;

        private Integer16Value _DIO4Pin;

        private Integer16Value _DIO5Pin;

        private EnumerationValue _DIO1Status;

        private EnumerationValue _DIO2Status;

        private EnumerationValue _DIO3Status;

        private EnumerationValue _DIO4Status;

        private EnumerationValue _DIO5Status;

        private EnumerationValue _DIO1CableColor;

        private EnumerationValue _DIO2CableColor;

        private EnumerationValue _DIO3CableColor;

        private EnumerationValue _DIO4CableColor;

        private EnumerationValue _DIO5CableColor;

        private Uint32Value _MinimumHoldReadyTime;

        private BooleanValue _MinimumHoldReadyTimeEnabled;

        private EnumerationValue _ImageExportImageFilter;

        private EnumerationValue _ImageExportImageType;

        private EnumerationValue _ImageExportFrameTransmitControl;

        private Integer32Value _ImageExportPortNumber;

        private EnumerationValue _ImageExportChannelType;

        private BooleanValue _ImageExportFTPFileNameUseDeviceName;

        private BooleanValue _ImageExportFTPFileNameUseFrameNumber;

        private BooleanValue _ImageExportFTPFileNameUseSlotNumber;

        private BooleanValue _ImageExportFTPFileNameUseInspectionName;

        private BooleanValue _ImageExportFTPFileNameUsePassFail;

        private BooleanValue _ImageExportFTPFileNameUseGUICustomString;

        private StringValue _ImageExportFTPFileNameGUICustomString;

        private BooleanValue _ImageExportFTPFileNameUseIECustomString;

        private Integer32Value _FOVMaximumWidthValue;

        private Integer32Value _FOVMaximumHeightValue;

        private Integer32Value _BitsPerPixelValue;

        private BooleanValue _SupportsColorValue;

        private EnumerationValue _IndustrialProtocolsMode;

        private EnumerationValue _IndustrialProtocolsWordFormat;

        private EnumerationValue _IndustrialProtocolsStringPacking;

        private EnumerationValue _IndustrialProtocolsStringLengths;

        private EnumerationValue _IndustrialProtocolsModbusUID0Enable;

        private CommandValue _IndustrialEthernetResetMapCommandValue;

        private ByteArrayValue _IndustrialEthernetMapDataValue;

        private IndustrialEthernetMap _IndustrialEthernetMap;
        
        private CommandValue _UserProfileResetFeaturesMapCommandValue;

        private UserProfile _UserProfile;

        private ByteArrayValue _UserProfileValue;

        public EnumerationValue _DataExportChannel;

        public EnumerationValue _DataExportFilter;

        public Integer32Value _DataExportPortNumber;

        public EnumerationValue _DataExportFrameTransmitControl;

        private CommandValue _DataExportResetMapCommandValue;

        private ByteArrayValue _DataExportMapDataValue;

        private DataExportMap _DataExportMap;

        public EnumerationValue _InputStringFilter;

        public Integer32Value _InputStringPortNumber;

        public ByteArrayValue _InputStringHeader;

        public ByteArrayValue _InputStringFooter;

        public BooleanValue _InputStringActAsTriggerSource;

        public EnumerationValue _SerialPortBaudRate;

        public EnumerationValue _SerialPortDataBits;

        public EnumerationValue _SerialPortParityControl;

        public EnumerationValue _SerialPortStopBits;

        // FTP Server Control
        private StringValue _FTPServerIPAddress;

        private Integer32Value _FTPServerPortNumber;

        private StringValue _FTPServerUserName;

        private StringValue _FTPServerPassword;

        private BooleanValue _FTPServerPassiveMode;

        private CommandValue _UpdateFTPServerSettingsCommandValue;

        private EnumerationValue _FTPServerConnectionMode;

        private ByteArrayValue _FTPFolderName;

        private BelveTor.Model.Values.ByteArrayValue _CalibrationSettingsDataValue;

        private BelveTor.Model.Values.CommandValue _EditCalibrationCommandValue;

        private BelveTor.Model.Values.CommandValue _AbortCalibrationCommandValue;

        private BelveTor.Model.Values.CommandValue _PreviewCalibrationCommandValue;

        private BelveTor.Model.Values.CommandValue _ApplyCalibrationCommandValue;

        private BelveTor.Model.Values.ByteArrayValue _CalibrationUserInputDataValue;

        private BelveTor.Model.Values.ByteArrayValue _RWCCalibrationsDataValue;

        private BelveTor.Model.Values.CommandValue _CalibrateCommandValue;

        /// <summary>
        /// Set to true by _CalibrationSettingsDataValue_ClientRequestCompleted whether the send
        /// succeeded or failed. It therefore marks that a send finished, not that it was accepted.
        /// </summary>
        private bool _IsCalibrationSendRequestCompleted;

        private bool _ImageIOBusy;

        private TOCDataSet _dataSet;

        /// <summary>
        /// Exposes the calibration completion flag. Its change notification is raised by name in
        /// the calibration completion handler, so the property name and that string must stay
        /// identical.
        /// </summary>
        public bool IsCalibrationSendRequestCompleted { get { return _IsCalibrationSendRequestCompleted; } }

        public BelveTor.Model.Values.ByteArrayValue CalibrationSettingsDataValue { get { return _CalibrationSettingsDataValue; } }
        #endregion

        #region Public Members

        public bool WasEmulatorConnectAttempted;

        #endregion

        #region Services
        #endregion Services

        #region Delegates/Events
        /// <summary>
        /// The three change-set events each wrap the received ChangeSet in a fresh
        /// ChangeSetNotifierEventArgs, so handlers get the set through e rather than through a
        /// field on this service.
        /// </summary>
        public event EventHandler<ChangeSetNotifierEventArgs> NewDeviceSettingsReceived;

        public event EventHandler<ChangeSetNotifierEventArgs> NewInspectionDefinitionReceived;

        public event EventHandler<ChangeSetNotifierEventArgs> NewInspectionInputsReceived;

        /// <summary>
        /// Plain EventHandler events. Apart from CapturedInspectionReceived, their Fire methods
        /// pass EventArgs.Empty, so handlers get no payload and must read any state from the
        /// sender.
        /// </summary>
        public event EventHandler InspectionLogLoaded;

        public event EventHandler CapturedInspectionReceived;

        public event EventHandler CapturedInspectionFrozenForPreview;

        public event EventHandler CapturedInspectionFrozenForTeach;

        public event EventHandler BackgroundPreviewAborted;

        public event EventHandler BackgroundTeachAborted;

        public event EventHandler<BackgroundInspectionCaptureServiceEventArgs> BackgroundInspectionReceived;

        /// <summary>
        /// Each FireEvent_ method below follows one pattern: copy the delegate, test for null, then
        /// invoke. Raising an event with no subscribers is then a no-op instead of a
        /// NullReferenceException.
        /// </summary>
        private void FireEvent_CapturedInspectionReceived()
        {
            // The local copy keeps the null check and the call on the same delegate instance. If a
            // handler unsubscribes on another thread between the two, the invoke still runs on a
            // non-null delegate.
            var tempEvent = CapturedInspectionReceived;
            if (tempEvent != null)
            {
                // CapturedInspectionReceived is declared as a plain EventHandler, but it is raised
                // with an InspectionNotifierEventArgs. Handlers that need that type must cast e,
                // and they get a new instance each time.
                tempEvent(this, new InspectionNotifierEventArgs());
            }
        }

        private void FireEvent_CapturedInspectionFrozenForPreview()
        {
            var tempEvent = CapturedInspectionFrozenForPreview;
            if (tempEvent != null)
            {
                tempEvent(this, EventArgs.Empty);
            }
        }

        private void FireEvent_CapturedInspectionFrozenForTeach()
        {
            var tempEvent = CapturedInspectionFrozenForTeach;
            if (tempEvent != null)
            {
                tempEvent(this, EventArgs.Empty);
            }
        }

        private void FireEvent_BackgroundInspectionReceived(BackgroundInspectionCaptureServiceEventArgs args)
        {
            var tempEvent = BackgroundInspectionReceived;
            if (tempEvent != null)
            {
                // Forwards the caller's args object unchanged, so every subscriber of one raise
                // sees the same BackgroundInspectionCaptureServiceEventArgs instance.
                tempEvent(this, args);
            }
        }

        private void FireEvent_BackgroundPreviewAborted()
        {
            var tempEvent = BackgroundPreviewAborted;
            if (tempEvent != null)
            {
                tempEvent(this, EventArgs.Empty);
            }
        }

        private void FireEvent_BackgroundTeachAborted()
        {
            var tempEvent = BackgroundTeachAborted;
            if (tempEvent != null)
            {
                tempEvent(this, EventArgs.Empty);
            }
        }

        private void FireEvent_NewDeviceSettingsReceived(ChangeSet deviceSettingsChangeSet)
        {
            var tempEvent = NewDeviceSettingsReceived;
            if (tempEvent != null)
            {
                // A new args object is built per raise around the given change set. A null change
                // set is passed through as is, with no check here.
                tempEvent(this, new ChangeSetNotifierEventArgs(deviceSettingsChangeSet));
            }
        }

        private void FireEvent_NewInspectionDefinitionReceived(ChangeSet inspectionDefinitionChangeSet)
        {
            var tempEvent = NewInspectionDefinitionReceived;
            if (tempEvent != null)
            {
                tempEvent(this, new ChangeSetNotifierEventArgs(inspectionDefinitionChangeSet));
            }
        }

        private void FireEvent_NewInspectionInputsReceived(ChangeSet inspectionInputsChangeSet)
        {
            var tempEvent = NewInspectionInputsReceived;
            if (tempEvent != null)
            {
                tempEvent(this, new ChangeSetNotifierEventArgs(inspectionInputsChangeSet));
            }
        }

        #endregion

        #region Private/Protected Methods

        #region Byte Array Converters for Complex Values
        /// <summary>
        /// Runs when a calibration settings send finishes. Any of the five expired, not-found or
        /// timeout states counts as the sensor rejecting the settings and registers an
        /// E_CALIBRATION_NAK error. Every other state, including ones not listed
        /// here, registers no error.
        /// </summary>
        private void _CalibrationSettingsDataValue_ClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
        {
            // The state test compares against five specific values. Adding a new failure state to
            // DataValueState has no effect here unless it is added to this condition.
            if (e.DataValueState == DataValueState.REQUEST_EXPIRED ||
                e.DataValueState == DataValueState.SENT_RESPONSE_NOT_FOUND ||
                e.DataValueState == DataValueState.UNKNOWN_TIMEOUT ||
                e.DataValueState == DataValueState.WRITE_REJECTED_TIMEOUT ||
                e.DataValueState == DataValueState.READY_SYNCBACK_FAILED_TIMEOUT)
            {
                // Register is used here, whereas the version mismatches in OnDeviceDictionaryEvent
                // use Latch, so calibration rejections are recorded through a different
                // RuntimeError call.
                RuntimeError.Register(ErrorLocationType.CALIBRATION_SETTING, ErrorCodeType.E_CALIBRATION_NAK, "Unable to apply new Calibration Settings");
            }
            // Set after the error check on every path. A watcher waiting for completion is
            // therefore released on both success and rejection and must check RuntimeError to tell
            // them apart.
            _IsCalibrationSendRequestCompleted = true;
            // Raised after the flag is written, so a listener that reads
            // IsCalibrationSendRequestCompleted in response already sees true.
            FirePropertyChanged("IsCalibrationSendRequestCompleted");
        }
        #endregion
       
        #region Command Channel State Event Handler
        /// <summary>
        /// Reacts to command channel state changes. CONNECTED starts the chain with the device
        /// dictionary. The three failure states share one rule: while the session is running, only
        /// a service failure is reported and teardown is left to the next connection. During
        /// startup, the whole service is stopped at once.
        /// </summary>
        private void OnCommandPortStateEvent(object sender, ChannelStateEventArgs e)
        {
            Log.DebugFormat("OnCommandPortStateEvent (Event==>{0})", e.EventType.ToString());

            // CONNECTED only starts the device dictionary service. Every later startup step comes
            // from that service's events and from OnServiceEvent, not from this handler.
            if (e.EventType == ChannelStateType.CONNECTED)
            {
                ServiceStatusInfo = "Starting Service: Device Dictionary";
                // If the device dictionary service itself aborts, OnServiceEvent sees
                // SERVICE_ABORTED while this session is still starting and stops the session.
                _DeviceDictionaryService.StartService();
            }
            else if (e.EventType == ChannelStateType.CONNECTION_LOST)
            {
                // The check reads ServiceState. A CONNECTION_LOST that arrives before the
                // background inspection capture step has set SERVICE_RUNNING therefore takes the
                // StopService path, even late in startup.
                if (this.ServiceState == ServiceStateType.SERVICE_RUNNING)
                {
                    FireEvent_ServiceFailure("Connection Lost: Command Channel");
                    // Stopping of sub-services is done at the New Connection event
                    // to enable reconnect retries.
                }
                else
                {
                    // Stopping of sub-services is done at the New Connection event
                    // to enable reconnect retries.
                    StopService(isAborted: true, abortInfo: "Connection Lost: Command Channel");
                }
            }
            else if (e.EventType == ChannelStateType.CONNECTING_FAILED)
            {
                // Same rule as CONNECTION_LOST: report only while running, otherwise abort the
                // whole startup with an explanatory abortInfo.
                if (this.ServiceState == ServiceStateType.SERVICE_RUNNING)
                {
                    FireEvent_ServiceFailure("Connection attempt failed: Command Channel");
                    // Stopping of sub-services is done at the New Connection event
                    // to enable reconnect retries.
                }
                else
                {
                    // Stopping of sub-services is done at the New Connection event
                    // to enable reconnect retries.
                    StopService(isAborted: true, abortInfo: "Connection attempt failed: Command Channel");
                }
            }
            else if (e.EventType == ChannelStateType.CONNECTION_ABORTED)
            {
                // Same running-versus-starting split as the two branches above, with only the
                // message text changed.
                if (this.ServiceState == ServiceStateType.SERVICE_RUNNING)
                {
                    FireEvent_ServiceFailure("Connection aborted: Command Channel");
                    // Stopping of sub-services is done at the New Connection event
                    // to enable reconnect retries.
                }
                else
                {
                    // Stopping of sub-services is done at the New Connection event
                    // to enable reconnect retries.                    
                    StopService(isAborted: true, abortInfo: "Connection Aborted: Command Channel");
                }
            }
            else
            {
                // IDLE and PREPARING states (no action)
            }
        }
        #endregion        

        #region Service Event Handler

        /// <summary>
        /// Handles state reports from every sub-service. Only SERVICE_ABORTED and SERVICE_RUNNING
        /// are acted on, and any other reported state falls through with no effect.
        /// </summary>
        private void OnServiceEvent(object sender, ServiceEventArgs e)
        {
            // An abort is judged by this session's own state. While starting, it stops everything.
            // While running, it only notifies. In any other session state, such as already
            // stopping, it is ignored.
            if (e.State == ServiceStateType.SERVICE_ABORTED)
            {
                // Reads the _ServiceState field directly, unlike OnCommandPortStateEvent, which
                // reads the ServiceState property.
                if (_ServiceState == ServiceStateType.SERVICE_STARTING)
                {
                    this.StopService(isAborted: true, abortInfo: "Subservice failure detected");
                }
                else if (_ServiceState == ServiceStateType.SERVICE_RUNNING)
                {
                    FireEvent_ServiceFailure("Subservice failure detected");
                }
            }
            else if (e.State == ServiceStateType.SERVICE_RUNNING)
            {
                // The device dictionary's next step is triggered by DICTIONARY_AVAILABLE in
                // OnDeviceDictionaryEvent, not by its SERVICE_RUNNING report. That is why reports
                // from these three senders are ignored here.
                if (sender == _DeviceDictionaryService || sender == _LayoutDictionaryService || sender == _RequestHandlerService)
                {
                    // Sub-services who have no following sequential sub-services
                    // already have their new state accounted for by this
                    // instance.  Nothing more to do.
                }
                else if (sender == this._ChangeSetCaptureService)
                {
                    ServiceStatusInfo = "Starting Service: System Log Capture";
                    // MAX_SYSTEM_DEBUG_LOG_ENTRIES is handed to the log service as its entry
                    // limit, so the session decides the capacity rather than the service.
                    _SystemDebugLogService.StartService(this.Sensor, MAX_SYSTEM_DEBUG_LOG_ENTRIES);
                }
                else if (sender == this._SystemDebugLogService)
                {
                    ServiceStatusInfo = "Starting Service: Live Inspection Capture";
                    // Each branch starts exactly one successor and passes the same Sensor.
                    // Reordering these branches changes the startup order, because each service
                    // only starts after its predecessor reports running.
                    _InspectionCaptureService.StartService(this.Sensor);
                }
                else if (sender == this._InspectionCaptureService)
                {
                    ServiceStatusInfo = "Starting Service: Inspection Logs Capture";
                    // Follows live inspection capture in the chain. An abort here during startup
                    // is caught by the SERVICE_ABORTED branch above and stops the session.
                    _InspectionLogsCaptureService.StartService(this.Sensor);
                }
                else if (sender == this._InspectionLogsCaptureService)
                {
                    ServiceStatusInfo = "Starting Service: Live Device Status";
                    // The live device status service starts here, but its refreshing is only
                    // switched on in the final branch, once background inspection capture is also
                    // running.
                    _LiveDeviceStatusService.StartService(this.Sensor);
                }
                else if (sender == this._LiveDeviceStatusService)
                {
                    ServiceStatusInfo = "Starting Service: Background Inspections";
                    // This is the last service started. Its own SERVICE_RUNNING report completes
                    // startup in the next branch.
                    _BackgroundInspectionCaptureService.StartService(this.Sensor);
                }
                else if (sender == this._BackgroundInspectionCaptureService)
                {
                    //(RUN MODE / Background Event Capture Starter)
                    ServiceState = ServiceStateType.SERVICE_RUNNING;
                    // Set only after every sub-service in the chain reports running, so the
                    // Running scope channel reflects a fully started session.
                    this.ScopeChannels.Running.State = true;
                    // Enabled last so that live status polling begins only once the session state
                    // is SERVICE_RUNNING. A failure during refresh is then reported as a service
                    // failure rather than a startup abort.
                    this._LiveDeviceStatusService.RefreshEnabled = true;
                }
                else
                {                    
                    // All bases should be covered, something got missed??
                    throw new Exception("Unknown service specified during service event handler");
                }
            }
        }

        #endregion Service Event Handler

        #region Device Dictionary Events

        /// <summary>
        /// Turns device dictionary outcomes into either the next startup step or a full abort.
        /// Event types not tested below are ignored.
        /// </summary>
        private void OnDeviceDictionaryEvent(object sender, DeviceDictionaryServiceEventArgs e)
        {
            Log.DebugFormat("OnDeviceDictionaryEvent: (Event==>{0})", e.EventType.ToString());

            // The three compatibility failures each latch a specific error code before stopping.
            // Parse failure and unavailability only stop, with their reason carried in abortInfo.
            if (e.EventType == DeviceDictionaryEventType.DICTIONARY_PROTOCOL_LOW)
            {
                RuntimeError.Latch(ErrorLocationType.SERVICE_DEVICE_DICTIONARY,
                                   ErrorCodeType.E_PROTOCOL_TOO_LOW,
                                   "The sensor device dictionary is too old to be supported");

                // StopService is called with isAborted true, so the reason string travels with the
                // stop, and a listener can show why the session ended.
                StopService(isAborted: true, abortInfo: "Service Aborted: Sensor version too low for this application");
            }
            else if (e.EventType == DeviceDictionaryEventType.DICTIONARY_PROTOCOL_HIGH)
            {
                RuntimeError.Latch(ErrorLocationType.SERVICE_DEVICE_DICTIONARY,
                                   ErrorCodeType.E_PROTOCOL_TOO_HIGH,
                                   "The sensor device dictionary is too new to be supported");
                StopService(isAborted: true, abortInfo: "Service Aborted: Sensor version too high for this application");
            }
            else if (e.EventType == DeviceDictionaryEventType.DICTIONARY_RELEASE_TYPE_MISMATCH)
            {
                RuntimeError.Latch(ErrorLocationType.SERVICE_DEVICE_DICTIONARY,
                                   ErrorCodeType.E_RELEASE_TYPE_MISMATCH,
                                   "Attempt to connect to sensor with release type mismatch");

                StopService(isAborted: true, abortInfo: "Service Aborted: Sensor vs. Remote GUI release type mismatch");
            }
            else if (e.EventType == DeviceDictionaryEventType.DICTIONARY_AVAILABLE)
            {
                // The dictionary is stored before the service is stopped, so the reference is
                // already in place when the stop or the layout dictionary start leads to any other
                // handler running.
                _DeviceDictionary = e.DeviceDictionary;
                // Stopped with isAborted false because it has finished its work. An aborted stop
                // could be taken as a failure of the session.
                _DeviceDictionaryService.StopService(isAborted: false);
                ServiceStatusInfo = "Starting Service: Layout Dictionary";
                // The layout dictionary is started only after the device dictionary is in hand. A
                // rejected or unparsable device dictionary therefore never reaches this step.
                _LayoutDictionaryService.StartService();
            }
            else if (e.EventType == DeviceDictionaryEventType.DICTIONARY_PARSE_FAILED)
            {
                // No RuntimeError entry is latched for a parse failure or a missing dictionary.
                // The abortInfo text is the only record of the cause.
                StopService(isAborted: true, abortInfo: "Service Failed: Device Dictionary Parse Failure");
            }
            else if (e.EventType == DeviceDictionaryEventType.DICTIONARY_NOT_AVAILABLE)
            {
                StopService(isAborted: true, abortInfo: "Service Failed: Device Dictionary Not Available");
            }
        }
        #endregion Device Dictionary Events

        #endregion Private/Protected Methods
    }
}
