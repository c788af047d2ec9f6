/*
 * Runs the session service's life cycle against one sensor and holds the fixed tables it needs:
 * communication channels, capture services, toolbox entries and calibration units. The constructor
 * creates the dictionary and request sub services on one shared command port. It routes every sub
 * service's events into this class's handlers, builds the channel list and starts all background
 * threads once. StartService then checks that the service is stopped, resets per-session counters
 * and opens the command port. StopService stops the sub services, unhooks handlers from cached
 * data values, drops the sensor, closes the port and leaves the service stopped or aborted, so
 * StartService can run again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using BelveTor.Model;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Inspections;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.Values;
using BelveTor.Services.SystemDebugLog;

namespace BelveTor.Services
{
    public partial class VESessionService : SessionService, ISensorController, IInspectionNotifier
    {
        #region Private Variables

        /// <summary>
        /// Maximum number of entries in the system log
        /// </summary>
        private readonly int MAX_SYSTEM_DEBUG_LOG_ENTRIES = 100000;

        /// <summary>
        /// Inspection and slot for the calibration inspection maximum index
        /// </summary>
        public readonly int CALIBRATION_INSPECTION_SLOT_MAX = 1005;

        /// <summary>
        /// Inspection and slot for the calibration inspection minimum index
        /// </summary>
        public readonly int CALIBRATION_INSPECTION_SLOT_MIN = 1000;

        /// <summary>
        /// Open/close related network communications between client & sensor; Pulse channel, DIO Trigger channel etc.
        /// </summary>
        private readonly CommandChannel _CommandPort = new CommandChannel("Remote GUI Command",
                                Scope.CommandChannel);

        /// <summary>
        /// Keeps the track of all open network connections with other machines/applications
        /// </summary>
        private readonly ObservableCollection<ChannelStatus> _ChannelStatusList = new ObservableCollection<ChannelStatus>();

        /// <summary>
        /// Channel reserved for sensor discover on network
        /// </summary>
        private ChannelStatus _ChannelStatusSensorDiscovery = new ChannelStatus("Sensor Discovery",
                                                                                    null); // Don't scope sensor discovery

        /// <summary>
        /// A channel possibly to communicate with the sensor to get a wide variety of info.
        /// </summary>
        private ChannelStatus _ReservedChannelStatusAdminCommand = new ChannelStatus("Admin Command", null);

        /// <summary>
        /// A channel reserved for diverting any current sensor traffic to new IP address if sensor IP has changed
        /// </summary>
        private ChannelStatus _ReservedChannelStatusDiscoveryRedirect = new ChannelStatus("Discovery Redirect", null);

        /// <summary>
        /// A channel reserved for available for future use
        /// </summary>
        private ChannelStatus _ReservedChannelStatusSoftwareScope = new ChannelStatus("Software Scope", null);

        /// <summary>
        /// A channel reserved for IE Diagnostics
        /// </summary>
        private ChannelStatus _ReservedChannelStatusIEDiagnostics = new ChannelStatus("IE Diagnostics", null);

        /// <summary>
        /// A channel reserved for Memory Monitor.  This is a hidden channel.
        /// </summary>
        private ChannelStatus _ReservedChannelStatusMemoryMonitor = new ChannelStatus("Memory Monitor", null);

        /// <summary>
        /// A separate thread that captures if there is any diferences in the last saved changeset (changeSetIndex) with
        /// that of a previous changeSetIndex in the sensor.
        /// theads starts and end running as the client connects and disconnects from the Sensor.
        /// </summary>
        private readonly ChangeSetCaptureService _ChangeSetCaptureService = new ChangeSetCaptureService();

        /// <summary>
        /// A separate thread that keeps capturing what the user is currently seeing in the Inspection window.
        /// This is what the user is currently seeing as an inspection over network
        /// A thread starts and end running as the client connects and disconnects from the Sensor. And this thred
        /// is started when atleast one user interface view is currently opened in the GUI that requires inpsection output.
        /// </summary>
        private readonly LiveInspectionCaptureService _InspectionCaptureService = new LiveInspectionCaptureService();

        /// <summary>
        /// Method that retrieves the stored inspections
        /// </summary>
        private readonly InspectionLogsCaptureService _InspectionLogsCaptureService = new InspectionLogsCaptureService();

        /// <summary>
        /// A seperate thread that captures a variety of real-time stats like cpu percentage free, temperature, image transfer rate etc from the sensor
        /// </summary>
        private readonly SystemDebugLogService _SystemDebugLogService = new SystemDebugLogService();

        /// <summary>
        /// A separate thread that keeps refreshing some live stats, that are useful for user to see, from the sensor like Bootcount, CPU Usage, Temperature, Board voltage
        /// and last platform error etc
        /// </summary>
        private readonly LiveDeviceStatusService _LiveDeviceStatusService = new LiveDeviceStatusService();

        /// <summary>
        /// A separate thread that captures inspection from the sensor in the background while user goes and do operations like learn track,
        /// Run button etc in the software GUI. Thread stops running once the intented operation is completed (Or if any new operations required background inspection,
        /// a new thread is started.)
        /// </summary>
        private readonly BackgroundInspectionCaptureService _BackgroundInspectionCaptureService = new BackgroundInspectionCaptureService();

        /// <summary>
        /// Device type identifier for the connected sensor; StopService sets it back to the empty
        /// string so the next session starts without one.
        /// </summary>
        private String _DeviceTypeID = "";
        /// <summary>
        /// Feature flags whose SupportsFeatureUserProfiles value decides, in StopService, whether
        /// the user profile is cleaned up and the login name cleared.
        /// </summary>
        private FeatureFlags _FeatureFlags = new FeatureFlags();
        /// <summary>
        /// Contains information of the available DIO of the sensor (label, value etc)
        /// </summary>
        private DIO_Info[] _DIO_InfoList = new DIO_Info[0];

        /// <summary>
        /// Device setting values gathered for the session; UnbindFromWellKnownValues clears this
        /// list when the sensor is dropped.
        /// </summary>
        private List<DataValue> _DeviceSettingsDataValues = new List<DataValue>();

        /// <summary>
        /// Properties related to calibration of images and measure data
        /// </summary>
        private readonly TransformSettings _CalibrationSettings = new TransformSettings();
        /// <summary>
        /// Calibration units offered to the user; the constructor fills it with eight units, and
        /// the list order is the order they are added there.
        /// </summary>
        private List<UnitsType> _AvailableCalibrationUnits = new List<UnitsType>();

        /// <summary>
        /// Observable, so views bound to the toolbox see entries as they are added or removed.
        /// </summary>
        private readonly ObservableCollection<ToolBoxEntry> _ToolBox = new ObservableCollection<ToolBoxEntry>();

        //
        // There are 6 top-level tool categories:
        // 1. Image Tools
        // 2. Measurement Tools
        // 3. Logic Tools
        // 4. Scripting Tools
        // 5. Hybrid Scripting and Logic Tools
        // 6. Sensor Control
        //
        // group [0] Image Tools
        //
        private readonly ToolBoxEntry _ToolArea = new ToolBoxEntry(ToolCategoryType.IMAGE,
                                                                   false,
                                                                   AddToolRuleType.ADD_ONLY_ONCE,
            "Area",
                                                                   1,
                                                                   TextKey.TOOL_AREA_NAME,
                                                                   TextKey.TOOL_AREA_DESCRIPTION);

        /// <summary>
        /// Like most entries, AverageGray passes false and ADD_ONLY_ONCE. Of the sixteen entries
        /// here, only Barcode and Bead pass true, and only Camera uses NOT_ALLOWED_SINGLETON.
        /// </summary>
        private readonly ToolBoxEntry _ToolAverageGray = new ToolBoxEntry(ToolCategoryType.IMAGE,
                                                                          false,
                                                                          AddToolRuleType.ADD_ONLY_ONCE,
                                                                          "AverageGray",
                                                                          12,
                                                                          TextKey.TOOL_AVGGRAY_NAME,
                                                                          TextKey.TOOL_AVGGRAY_DESCRIPTION);

        /// <summary>
        /// Barcode is one of only two entries whose second argument is true; the integer arguments
        /// of all sixteen entries are distinct values.
        /// </summary>
        private readonly ToolBoxEntry _ToolBarcode = new ToolBoxEntry(ToolCategoryType.IMAGE,
                                                                      true,
                                                                      AddToolRuleType.ADD_ONLY_ONCE,
                                                                      "Barcode",
                                                                      7,
                                                                      TextKey.TOOL_BARCODE_NAME,
                                                                      TextKey.TOOL_BARCODE_DESCRIPTION);

        /// <summary>
        /// Bead is the other entry passing true as its second argument.
        /// </summary>
        private readonly ToolBoxEntry _ToolBead = new ToolBoxEntry(ToolCategoryType.IMAGE,
                                                                   true,
                                                                   AddToolRuleType.ADD_ONLY_ONCE,
                                                                   "Bead",
                                                                   11,
                                                                   TextKey.TOOL_BEAD_NAME,
                                                                   TextKey.TOOL_BEAD_DESCRIPTION);

        /// <summary>
        /// Blemish takes its name and description from the TOOL_BLEMISH_LOGIC text keys, although
        /// it is declared in the IMAGE category.
        /// </summary>
        private readonly ToolBoxEntry _ToolBlemish = new ToolBoxEntry(ToolCategoryType.IMAGE,
                                                                      false,
                                                                      AddToolRuleType.ADD_ONLY_ONCE,
                                                                      "Blemish",
                                                                      5,
                                                                      TextKey.TOOL_BLEMISH_LOGIC_NAME,
                                                                      TextKey.TOOL_BLEMISH_LOGIC_DESCRIPTION);

        /// <summary>
        /// Blob, like the other image entries, is limited to a single add by ADD_ONLY_ONCE.
        /// </summary>
        private readonly ToolBoxEntry _ToolBlob = new ToolBoxEntry(ToolCategoryType.IMAGE,
                                                                   false,
                                                                   AddToolRuleType.ADD_ONLY_ONCE,
                                                                   "Blob",
                                                                   10,
                                                                   TextKey.TOOL_BLOB_NAME,
                                                                   TextKey.TOOL_BLOB_DESCRIPTION);

        /// <summary>
        /// Camera is a sensor-control entry marked NOT_ALLOWED_SINGLETON, so it is listed in the
        /// catalogue but cannot be added as a tool.
        /// </summary>
        private readonly ToolBoxEntry _ToolCamera = new ToolBoxEntry(ToolCategoryType.IMAGE,
                                                                     false,
                                                                     AddToolRuleType.NOT_ALLOWED_SINGLETON,
                                                                     "Camera",
                                                                     9,
                                                                     TextKey.TOOL_VISION_CAM_CFG_NAME,
                                                                     TextKey.TOOL_VISION_CAM_CFG_DESCRIPTION);

        /// <summary>
        /// Edge entry, IMAGE category, added at most once.
        /// </summary>
        private readonly ToolBoxEntry _ToolEdge = new ToolBoxEntry(ToolCategoryType.IMAGE, false, AddToolRuleType.ADD_ONLY_ONCE,
                                                                   "Edge", 14,
                                                                   TextKey.TOOL_EDGE_NAME, TextKey.TOOL_EDGE_DESCRIPTION);

        /// <summary>
        /// LocateEx entry, IMAGE category, added at most once.
        /// </summary>
        private readonly ToolBoxEntry _ToolLocateEx = new ToolBoxEntry(ToolCategoryType.IMAGE, false,
                                                                       AddToolRuleType.ADD_ONLY_ONCE,
                                                                       "LocateEx", 17,
                                                                       TextKey.TOOL_LOCATEEX_NAME,
                                                                       TextKey.TOOL_LOCATEEX_DESCRIPTION);

        /// <summary>
        /// Match entry, IMAGE category, added at most once.
        /// </summary>
        private readonly ToolBoxEntry _ToolMatch = new ToolBoxEntry(ToolCategoryType.IMAGE, false, AddToolRuleType.ADD_ONLY_ONCE,
                                                                    "Match", 3,
                                                                    TextKey.TOOL_MATCH_NAME,
                                                                    TextKey.TOOL_MATCH_DESCRIPTION);

        //
        // group [1] Measurement Tools
        private readonly ToolBoxEntry _ToolMath = new ToolBoxEntry(ToolCategoryType.ANALYSIS, false,
                                                                   AddToolRuleType.ADD_ONLY_ONCE,
                                                                   "Math", 13,
                                                                   TextKey.TOOL_MATH_NAME, TextKey.TOOL_MATH_DESCRIPTION);

        /// <summary>
        /// Math, Measure and Logic use the ANALYSIS category even though the comments above place
        /// them in separate groups.
        /// </summary>
        private readonly ToolBoxEntry _ToolMeasure = new ToolBoxEntry(ToolCategoryType.ANALYSIS, false,
                                                                      AddToolRuleType.ADD_ONLY_ONCE,
                                                                      "Measure", 18,
                                                                      TextKey.TOOL_MEASURE_NAME,
                                                                      TextKey.TOOL_MEASURE_DESCRIPTION);

        /// <summary>
        /// Object sits under the measurement heading but is categorised as IMAGE.
        /// </summary>
        private readonly ToolBoxEntry _ToolObject = new ToolBoxEntry(ToolCategoryType.IMAGE, false,
                                                                     AddToolRuleType.ADD_ONLY_ONCE,
                                                                     "Object", 16,
                                                                     TextKey.TOOL_OBJECT_NAME,
                                                                     TextKey.TOOL_OBJECT_DESCRIPTION);

        //
        // group [2] Logic Tools
        private readonly ToolBoxEntry _ToolLogic = new ToolBoxEntry(ToolCategoryType.ANALYSIS, false,
                                                                    AddToolRuleType.ADD_ONLY_ONCE,
                                                                    "Logic", 19,
                                                                    TextKey.TOOL_LOGIC_NAME, TextKey.TOOL_LOGIC_DESCRIPTION);
        /// <summary>
        /// LineDetect is declared under the Logic heading but uses the IMAGE category. Its
        /// description key is TOOL_LINEDETECTION_DESCRIPTION while its name key is
        /// TOOL_LINEDETECT_NAME.
        /// </summary>
        private readonly ToolBoxEntry _ToolLineDetect = new ToolBoxEntry(ToolCategoryType.IMAGE,
                                                                    false,
                                                                   AddToolRuleType.ADD_ONLY_ONCE,
                                                                    "LineDetect",
                                                                    20,
                                                                    TextKey.TOOL_LINEDETECT_NAME,
                                                                    TextKey.TOOL_LINEDETECTION_DESCRIPTION);
        /// <summary>
        /// CircleDetect, like LineDetect, is declared under the Logic heading with the IMAGE
        /// category.
        /// </summary>
        private readonly ToolBoxEntry _ToolCircleDetect = new ToolBoxEntry(ToolCategoryType.IMAGE,
                                                                    false,
                                                                   AddToolRuleType.ADD_ONLY_ONCE,
                                                                    "CircleDetect",
                                                                    21,
                                                                    TextKey.TOOL_CIRCLEDETECT_NAME,
                                                                    TextKey.TOOL_CIRCLEDETECTION_DESCRIPTION);


        /// <summary>
        /// In-memory representation of captured inspection
        /// </summary>
        private CapturedInspection _capturedInspection = new CapturedInspection(0);

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the sub services, wires their events to this object and fills the channel and
        /// unit lists. It then starts the command port thread and every capture service's threads,
        /// so they are already running before any StartService call.
        /// </summary>
        public VESessionService()
        {
            // The device dictionary gets the shared command port plus the accepted firmware
            // protocol range and release type, so it can judge whether a connected sensor's
            // protocol fits.
            _DeviceDictionaryService = new DeviceDictionaryService(_CommandPort, Versions.VEFirmwareProtocolMinimum,
                                                                  Versions.VEFirmwareProtocolMaximum,
                                                                  Versions.RELEASE_TYPE);
            // Layout dictionary and request handler use the same command port instance as the
            // device dictionary, so all three share one connection to the sensor.
            _LayoutDictionaryService = new LayoutDictionaryService(_CommandPort);
            _RequestHandlerService = new RequestHandlerService(_CommandPort);

            // Bubble service events and dictionary events up from the sub services to the session service object users.

            _DeviceDictionaryService.ServiceEvent += OnServiceEvent;
            _LayoutDictionaryService.ServiceEvent += OnServiceEvent;
            _RequestHandlerService.ServiceEvent += OnServiceEvent;
            // The nine sub services all report ServiceEvent to the single OnServiceEvent handler,
            // so that handler cannot tell them apart except by what the event carries.
            _ChangeSetCaptureService.ServiceEvent += OnServiceEvent;
            _SystemDebugLogService.ServiceEvent += OnServiceEvent;
            _InspectionCaptureService.ServiceEvent += OnServiceEvent;
            _InspectionLogsCaptureService.ServiceEvent += OnServiceEvent;
            _LiveDeviceStatusService.ServiceEvent += OnServiceEvent;
            _BackgroundInspectionCaptureService.ServiceEvent += OnServiceEvent;

            // Device and layout dictionary changes go to separate handlers, unlike service events.
            _DeviceDictionaryService.DictionaryEvent += OnDeviceDictionaryEvent;
            _LayoutDictionaryService.DictionaryEvent += OnLayoutDictionaryEvent;

            // Subscribes to the raw device status object's own property changes, not to the
            // service, so each refreshed live stat reaches this class individually.
            _LiveDeviceStatusService.RawDeviceStatus.PropertyChanged += OnLiveDeviceStatusRawDeviceStatusPropertyChanged;

            // CapturedInspects come from either the regular or background capture services
            _InspectionCaptureService.NewCapturedInspectionReceived += OnCapturedInspectionReceived;
            // Live capture can freeze a captured inspection for two purposes, preview and teach,
            // and each has its own handler.
            _InspectionCaptureService.CapturedInspectionFrozenForPreview += OnCapturedInspectionFrozenForPreview;
            _InspectionCaptureService.CapturedInspectionFrozenForTeach += OnCapturedInspectionFrozenForTeach;

            // Use the request handler to unfreeze and update frame status
            _RequestHandlerService.PropertyChanged += OnRequestHandlerPropertyChanged;
            // The live inspection capture service is handed to the request handler as its frame
            // locker, tying unfreeze requests to live capture; frame status changes come back
            // through OnRequestHandlerPropertyChanged.
            _RequestHandlerService.FrameLocker = _InspectionCaptureService;

            // The change-set capture service delivers three kinds of updates: device settings,
            // inspection definitions and inspection inputs.
            _ChangeSetCaptureService.NewDeviceSettingsReceived += OnNewDeviceSettingsReceived;
            _ChangeSetCaptureService.NewInspectionDefinitionReceived += OnNewInspectionDefinitionReceived;
            _ChangeSetCaptureService.NewInspectionInputsReceived += OnNewInspectionInputsReceived;

            // Background capture reports a received inspection, or an abort of a preview or of a
            // teach, each to its own handler.
            _BackgroundInspectionCaptureService.BackgroundInspectionReceived += OnBackgroundInspectionReceived;
            _BackgroundInspectionCaptureService.BackgroundPreviewAborted += OnBackgroundPreviewAborted;
            _BackgroundInspectionCaptureService.BackgroundTeachAborted += OnBackgroundTeachAborted;


            // Gives the change-set capture service the request handler's sequence number as its
            // active sequence number.
            _ChangeSetCaptureService.ActiveSequenceNumber = _RequestHandlerService.SequenceNumber;

            // Sensor discovery is pinned to its default port; the five reserved channels below are
            // each pinned to a fixed port from ServicePortAssignments.
            _ChannelStatusSensorDiscovery.SetPreReserved(ServicePortAssignments.SensorDiscoveryDefaultPortNum);
            _ReservedChannelStatusAdminCommand.SetPreReserved(ServicePortAssignments.AdminCommandChannel);
            _ReservedChannelStatusDiscoveryRedirect.SetPreReserved(ServicePortAssignments.DiscoveryRedirectChannel);
            _ReservedChannelStatusSoftwareScope.SetPreReserved(ServicePortAssignments.SoftwareScopeChannel);
            _ReservedChannelStatusIEDiagnostics.SetPreReserved(ServicePortAssignments.IEDiagnosticsChannel);
            _ReservedChannelStatusMemoryMonitor.SetPreReserved(ServicePortAssignments.MemoryMonitorChannel);

            // Thirteen channels go into the list in this order, and StartService walks this list
            // when it resets channels left open.
            _ChannelStatusList.Add(_ChannelStatusSensorDiscovery);
            _ChannelStatusList.Add(_ReservedChannelStatusAdminCommand);
            // The command port's own channel status is listed, not a separate reserved entry.
            _ChannelStatusList.Add(_CommandPort.ChannelStatus);
            // Each capture service owns its channel status; listing them here lets StartService
            // reset them together with the reserved ones.
            _ChannelStatusList.Add(_SystemDebugLogService.ChannelStatus);
            _ChannelStatusList.Add(_LiveDeviceStatusService.ChannelStatus);
            _ChannelStatusList.Add(_InspectionLogsCaptureService.ChannelStatus);
            _ChannelStatusList.Add(_ChangeSetCaptureService.ChannelStatus);
            _ChannelStatusList.Add(_BackgroundInspectionCaptureService.ChannelStatus);
            _ChannelStatusList.Add(_InspectionCaptureService.ChannelStatus);
            _ChannelStatusList.Add(_ReservedChannelStatusDiscoveryRedirect);
            _ChannelStatusList.Add(_ReservedChannelStatusSoftwareScope);
            _ChannelStatusList.Add(_ReservedChannelStatusIEDiagnostics);
            _ChannelStatusList.Add(_ReservedChannelStatusMemoryMonitor);


            // PIXELS is added first, so it is the first unit in the list.
            _AvailableCalibrationUnits.Add(UnitsType.PIXELS);
            _AvailableCalibrationUnits.Add(UnitsType.SPATIAL_INCHES);
            _AvailableCalibrationUnits.Add(UnitsType.SPATIAL_CENTIMETERS);
            _AvailableCalibrationUnits.Add(UnitsType.SPATIAL_MILLIMETERS);
            _AvailableCalibrationUnits.Add(UnitsType.SPATIAL_FEET);
            _AvailableCalibrationUnits.Add(UnitsType.SPATIAL_METERS);
            _AvailableCalibrationUnits.Add(UnitsType.INCH_FRACTIONAL);
            _AvailableCalibrationUnits.Add(UnitsType.SPATIAL_YARDS);



            // The command port channel is put into preclose on the GUI command port before its
            // thread starts.
            _CommandPort.ChannelStatus.SetPreClosed(ServicePortAssignments.GUICommandChannel);
            // Subscribed before StartThread so that port state events raised once the thread runs
            // reach OnCommandPortStateEvent.
            _CommandPort.PortStateEvent += OnCommandPortStateEvent;
            _CommandPort.StartThread();
            // Capture service threads start here, once per object; StartService opens the
            // connection but does not start them again.
            _LiveDeviceStatusService.StartThreads();
            _SystemDebugLogService.StartThreads();
            _ChangeSetCaptureService.StartThreads();
            _InspectionCaptureService.StartThreads();
            _BackgroundInspectionCaptureService.StartThreads();
            _InspectionLogsCaptureService.StartThreads();
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Forwards the sensor's firmware protocol version to the feature flags, which derive the
        /// supported features from it.
        /// </summary>
        public override void SetSensorFirmwareProtocolVersion(int sensorFirmwareProtocolVersion)
        {
            FeatureFlags.SetProtocolVersion(sensorFirmwareProtocolVersion);
        }

        /// <summary>
        /// Begins a session with the given sensor. It throws on a null descriptor, on a state other
        /// than stopped or aborted, or when a sensor is still attached. Otherwise it resets the
        /// session counters and starts opening the command port.
        /// </summary>
        public override void StartService(BaseSensorDescriptor sensorDescriptor)
        {
            // The sentinel is disposed when the block exits, including when one of the exceptions
            // below is thrown.
            using (new ScopeSentinel(ScopeChannels.Start, true))
            {
            //the image loader process accesses the sensor loaded. so need to make sure that it is done at the
            //correct time, i.e. in the session service only. the maintenance service does the loading of sensor file.
            _ImageLoader = new ImageLoader(this, MaintenanceService);

            // A null descriptor is recorded on the scope channels before throwing; the image
            // loader has already been created at this point.
            if (sensorDescriptor == null)
            {
                ScopeChannels.SetStartWithNullDescriptor();
                throw new ArgumentNullException("sensorDescriptor");
            }
            // Only SERVICE_STOPPED or SERVICE_ABORTED may start; for example, a service in
            // SERVICE_STARTING or SERVICE_SHUTTING_DOWN throws here after recording the rejected
            // start.
            if (ServiceState != ServiceStateType.SERVICE_ABORTED && ServiceState != ServiceStateType.SERVICE_STOPPED)
            {
                ScopeChannels.SetStartWhenNotStopped();
                throw new Exception("Attempting to start SensorService when already started.  ServiceState=" +
                                    ServiceState.ToString());
            }
            // StopService sets Sensor to null, so a non-null sensor here means the previous
            // session was not stopped; unlike the checks above, this branch records nothing on the
            // scope channels.
            if (Sensor != null)
            {
                throw new Exception("Attempting to start SensorService when already started (Sensor <> null)");
            }

            // Any channel left open from the previous session is put back into preclose with its
            // current port number. Channels already DISCONNECTED or RESERVED are left as they are.
            foreach (ChannelStatus channelStatus in _ChannelStatusList)
            {
                // For example, a channel left in a connected state on port 5000 becomes preclosed
                // on port 5000, while a DISCONNECTED or RESERVED channel is skipped.
                if (channelStatus.ChannelState != ChannelStateType.DISCONNECTED &&
                    channelStatus.ChannelState != ChannelStateType.RESERVED)
                {
                    channelStatus.SetPreClosed(channelStatus.PortNumber);
                }
            }

            // Per-session counters and the active inspection's CRC and slot are zeroed so the new
            // session inherits nothing from the last one.
            _TotalServiceFailures = 0;
            _LastChangeSetIndex = 0;
            _InspectionDirectoryChangeCount = 0;
            _ActiveInspectionCRC = 0;
            _ActiveInspectionSlotNumber = 0;

            // The descriptor is stored and marked connected before the connection is opened;
            // StopService later clears the flag and the reference.
            ActiveDescriptor = sensorDescriptor;
            ActiveDescriptor.IsConnected = true;
            // Records whether this attempt targets an emulator, copied from the descriptor.
            WasEmulatorConnectAttempted = ActiveDescriptor.IsEmulator;

            // The state is SERVICE_STARTING when the connection attempt begins, and this method
            // leaves it there.
            ServiceState = ServiceStateType.SERVICE_STARTING;
            // Opens the GUI command channel to the sensor's IP address with the connect timeout;
            // the outcome comes back through the port state events handled by
            // OnCommandPortStateEvent.
            _CommandPort.OpenConnection(ActiveDescriptor.IPAddress.Text,
                ServicePortAssignments.GUICommandChannel, ChannelConstants.CONNECT_TIMED_OUT_MSEC);
            }
        }

        /// <summary>
        /// Ends the session: stops sub services, unhooks handlers, drops the sensor and closes the
        /// port. The final state is SERVICE_ABORTED when isAborted is true, otherwise
        /// SERVICE_STOPPED. abortInfo becomes the final status text.
        /// </summary>
        public override void StopService(bool isAborted = false, string abortInfo = "")
        {
            using (new ScopeSentinel(ScopeChannels.Stop, true))
            {
            // Only SERVICE_STARTING or SERVICE_RUNNING proceed; any other state is recorded on the
            // scope channels and the call returns without changes.
            if (ServiceState != ServiceStateType.SERVICE_STARTING && ServiceState != ServiceStateType.SERVICE_RUNNING)
            {
                ScopeChannels.SetStopWhenNotRunning();
                return;
            }
            if (ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN)
            {
                ScopeChannels.SetStopWhenAlreadyStopping();
                return;
            }

            // Setting SERVICE_SHUTTING_DOWN first means a nested StopService call made during the
            // teardown below fails the check above and returns at once.
            ServiceState = ServiceStateType.SERVICE_SHUTTING_DOWN;
            if (isAborted)
            {
                // This interim message is replaced by abortInfo near the end of the method.
                ServiceStatusInfo = "Service is aborting";
            }
            else
            {
                ServiceStatusInfo = "Service is shutting down";
            }

            // Pinging is marked off before any sub service stops.
            ScopeChannels.Pinging.State = false;

            // Each sub service is told whether this is an abort, in this fixed order:
            // dictionaries, live status, request handler, then the capture services.
            _DeviceDictionaryService.StopService(isAborted);
            _LayoutDictionaryService.StopService(isAborted);
            _LiveDeviceStatusService.StopService(isAborted);
            _RequestHandlerService.StopService(isAborted);
            _ChangeSetCaptureService.StopService(isAborted);
            _SystemDebugLogService.StopService(isAborted);
            _InspectionCaptureService.StopService(isAborted);
            _InspectionLogsCaptureService.StopService(isAborted);
            _BackgroundInspectionCaptureService.StopService(isAborted);

            // Handlers are removed from the cached data values here, before
            // UnbindFromWellKnownValues nulls these fields. Once the fields are null the handlers
            // could no longer be removed, and the old values would keep calling back into this
            // service.
            if (_InspectionDirectoryValue != null)
                _InspectionDirectoryValue.ClientRequestCompleted -= OnInspectionDirectoryValueUpdated;
                
            if (_ModelNumberValue != null)
                _ModelNumberValue.ClientRequestCompleted -= OnModelNumberValueUpdated;

            if (_AvailableToolListValue != null)
                _AvailableToolListValue.ClientRequestCompleted -= OnAvailableToolListValueUpdated;

            if (_IndustrialEthernetMapDataValue != null)
                _IndustrialEthernetMapDataValue.PropertyChanged -= OnIndustrialEthernetMapValueUpdated;

            if (_DataExportMapDataValue != null)
                _DataExportMapDataValue.PropertyChanged -= OnDataExportMapDataValue_PropertyChanged;

            if (_CompatiblePlatformsValue != null)
                _CompatiblePlatformsValue.PropertyChanged -= OnCompatiblePlatformsValue_PropertyChanged;

            // User profile teardown runs only when the feature flags support user profiles and a
            // profile value exists.
            if (_FeatureFlags.SupportsFeatureUserProfiles && _UserProfileValue != null)
            {
                if (_UserProfileValue != null)
                    _UserProfileValue.PropertyChanged -= OnUserProfileDataValue_PropertyChanged;

                // The profile is cleaned up before its reference is dropped.
                _UserProfile.Cleanup();
                _UserProfile = null;

                // The login name is cleared and CurrentUser is raised so bound views stop showing
                // the logged-in user.
                ActiveDescriptor.LoginName = String.Empty;
                FirePropertyChanged("CurrentUser");
            }

            // Calibration settings have two handlers, one for property changes and one for
            // completed client requests, and both are removed.
            if (_CalibrationSettingsDataValue != null)
            {
                _CalibrationSettingsDataValue.PropertyChanged -= OnCalibrationSettingsValueUpdated;
                _CalibrationSettingsDataValue.ClientRequestCompleted -= _CalibrationSettingsDataValue_ClientRequestCompleted;
            }

            // Sensor-bound data is unbound and detached before Sensor becomes null, and listeners
            // are told through the Sensor property change.
            if (Sensor != null)
            {
                // Well-known value references are nulled only when a sensor was attached; with no
                // sensor they keep their current references.
                UnbindFromWellKnownValues();

                DetachFixedValueList();
                DetachInspectionDataValues();

                Sensor = null;
                FirePropertyChanged("Sensor");
            }

            if (_CommandPort.IsConnected)
            {
                // Blocks until the port is closed, so the method does not go on to clear the
                // descriptor while the connection is still open.
                _CommandPort.CloseConnection(blockUntilClosed: true);
            }

            

            _DeviceTypeID = "";

            // For example, StopService(true, "Link lost") ends with the status "Link lost" and
            // SERVICE_ABORTED, while StopService() ends with an empty status and SERVICE_STOPPED.
            ServiceStatusInfo = abortInfo;

            // The descriptor is marked disconnected and released; StartService sets a new one on
            // the next start.
            ActiveDescriptor.IsConnected = false;
            ActiveDescriptor = null;

            // Either final state is one that StartService accepts, so the service can be started
            // again.
            ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;

            // Running is cleared last, after all teardown steps.
            ScopeChannels.Running.State = false;
            }
        }

        /// <summary>
        /// Drops every cached reference to the sensor's well-known data values and clears the
        /// device settings list. It removes no handlers, so StopService detaches the ones it tracks
        /// before calling this. Afterwards every field here is null until it is bound to the next
        /// sensor's values.
        /// </summary>
        private void UnbindFromWellKnownValues()
        {
            _DeviceSettingsDataValues.Clear();

            // Command values are nulled, so code that uses them between sessions must check for
            // null.
            _TriggerImmediateCommandValue = null;
            _InspectionResultsResetCommandValue = null;
            _ProductChangeByNameCommandValue = null;
            _ProductChangeByNumberCommandValue = null;
            _ReleaseFrameCommandValue = null;

            // Inspection log controls and counters are dropped with the other values.
            _InspectionLogsPauseCommandValue = null;
            _InspectionLogsPublishCommandValue = null;
            _InspectionLogsAbortPublishCommandValue = null;
            _InspectionLogsFlushCommandValue = null;
            _InspectionLogsTotalCapturedValue = null;
            _InspectionLogsQueueModeValue = null;
            _InspectionLogsCollectionFilterValue = null;
            _InspectionLogsCaptureLimit = null;
            _InspectionLogsCollectSlotNumberValue = null;

            // The inspection directory and model number values had their ClientRequestCompleted
            // handlers removed in StopService before being nulled here.
            _InspectionDirectoryValue = null;
            _InspectionNameValue = null;
            _InspectionNumberValue = null;
            _ModelNumberValue = null;

            _RemoveInspectionCommandValue = null;
            _AddInspectionCommandValue = null;
            _AddNewInspectionCommandValue = null;

            // The tool list value had its handler removed in StopService; the tool command values
            // had none removed there.
            _AvailableToolListValue = null;
            _AddToolCommandValue = null;
            _RemoveToolCommandValue = null;
            _RemoveAllToolsFromCommandValue = null;
            _CopyToolCommandValue = null; 
            _MoveToolCommandValue = null;

            // Device identity, version and counter values, including compatible platforms, whose
            // PropertyChanged handler StopService removed first.
            _SeriesIDValue = null;
            _FamilyIDValue = null;
            _SerialNumberValue = null;
            _PlatformNumericIdValue = null;
            _PlatformVersionValue = null;
            _CompatiblePlatformsValue = null;
            _globalCRCValue = null;
            _BootCountValue = null;
            _HourCountValue = null;

            _StartAutoExposureCommandValue = null;
            _AbortAutoExposureCommandValue = null;
            _UndoAutoExposureCommandValue = null;
            _BarcodeAutoLearnCommandValue = null;

            _NameValue = null;
            _FirmwareVersionValue = null;
            _BuildNumberValue = null;
            _ReleaseTypeValue = null;
            _ReleaseLabelValue = null;

            // Network addressing and speed values are dropped together.
            _IPAddressValue = null;
            _MACAddressValue = null;
            _SubnetMaskValue = null;
            _GatewayValue = null;

            _MaxNegotiationSpeedValue = null;
            _AllowedMaxNegotiationSpeedListValue = null;
            _CurrentNegotiationSpeedValue = null;
            _VMBandwidthLimit = null;

            _SystemErrorValue = null;

            _RebootSensorCommandValue = null;

            _FOVMaximumWidthValue = null;
            _FOVMaximumHeightValue = null;

            _BitsPerPixelValue = null;
            _SupportsColorValue = null;

            // The five DIO lines each have a definition, pin, status and cable colour value, all
            // dropped here.
            _DIO1Definition = null;
            _DIO2Definition = null;
            _DIO3Definition = null;
            _DIO4Definition = null;
            _DIO5Definition = null;

            _DIO1Pin = null;
            _DIO2Pin = null;
            _DIO3Pin = null;
            _DIO4Pin = null;
            _DIO5Pin = null;

            _DIO1Status = null;
            _DIO2Status = null;
            _DIO3Status = null;
            _DIO4Status = null;
            _DIO5Status = null;

            _DIO1CableColor = null;
            _DIO2CableColor = null;
            _DIO3CableColor = null;
            _DIO4CableColor = null;
            _DIO5CableColor = null;

            _MinimumHoldReadyTime = null;
            _MinimumHoldReadyTimeEnabled = null;

            // Image export and FTP file-naming values.
            _ImageExportImageFilter = null;
            _ImageExportImageType = null;
            _ImageExportFrameTransmitControl = null;
            _ImageExportPortNumber = null;
            _ImageExportChannelType = null;

            _ImageExportFTPFileNameUseDeviceName = null;
            _ImageExportFTPFileNameUseFrameNumber = null;
            _ImageExportFTPFileNameUseSlotNumber = null;
            _ImageExportFTPFileNameUseInspectionName = null;
            _ImageExportFTPFileNameUsePassFail = null;
            _ImageExportFTPFileNameUseGUICustomString = null;
            _ImageExportFTPFileNameGUICustomString = null;
            _ImageExportFTPFileNameUseIECustomString = null;

            // Industrial protocol settings. The map value had its PropertyChanged handler removed
            // in StopService.
            _IndustrialProtocolsMode = null;
            _IndustrialProtocolsWordFormat = null;
            _IndustrialProtocolsStringPacking = null;
            _IndustrialProtocolsStringLengths = null;
            _IndustrialProtocolsModbusUID0Enable = null;

            _IndustrialEthernetResetMapCommandValue = null;
            _IndustrialEthernetMapDataValue = null;

            _DataExportChannel = null;
            _DataExportFilter = null;
            _DataExportPortNumber = null;
            _DataExportFrameTransmitControl = null;

            // The data export map value and the user profile value also had handlers removed in
            // StopService before being nulled here.
            _DataExportResetMapCommandValue = null;
            _DataExportMapDataValue = null;
            // The profile is nulled here as well, whether or not StopService ran its cleanup
            // branch.
            _UserProfile = null;
            _UserProfileValue = null;

            // Serial port settings.
            _SerialPortBaudRate = null;
            _SerialPortDataBits = null;
            _SerialPortParityControl = null;
            _SerialPortStopBits = null;

            // FTP server connection settings.
            _FTPServerIPAddress = null;
            _FTPServerPortNumber = null;
            _FTPServerUserName = null;
            _FTPFolderName = null;
            _FTPServerPassword = null;
            _FTPServerPassiveMode = null;
            _FTPServerConnectionMode = null;

            // Calibration values. The settings value had both of its handlers removed in
            // StopService.
            _CalibrationSettingsDataValue = null;
            _EditCalibrationCommandValue = null;
            _AbortCalibrationCommandValue = null;
            _PreviewCalibrationCommandValue = null;
            _ApplyCalibrationCommandValue = null;
            _CalibrationUserInputDataValue = null;
            _RWCCalibrationsDataValue = null;

            _CalibrateCommandValue = null;

            _ClearSystemErrorCommandValue = null;
            _UptimeValue = null;

            _UpdateEthernetSettingsCommandValue = null;
            _ConfigurationResetCommandValue = null;
            _UpdateFTPServerSettingsCommandValue = null;
            _UserProfileResetFeaturesMapCommandValue = null;

            // Input string settings are the last group dropped.
            _InputStringFilter = null;
            _InputStringPortNumber = null;
            _InputStringHeader = null;
            _InputStringFooter = null;
            _InputStringActAsTriggerSource = null;

        }

        /// <summary>
        /// Attaches a handler that passes the data value's current ActualValue to action whenever
        /// that property changes on an initialized value. The handler is an anonymous lambda, so it
        /// cannot be removed with -= and stays attached as long as dataValue exists. For example,
        /// with Bind(v, x =&gt; n = x), a change raised while v is VALUE_UNITIALIZED is ignored, as
        /// is a "Label" change. An "ActualValue" change on an initialized v sets n to the new
        /// value.
        /// </summary>
        private void Bind<T>(IDataValue<T> dataValue, Action<T> action)
        {
            // Bind to well-known data regardless if the current user can see them, for the most up-to-date values
            dataValue.PropertyChanged += (s, e) =>
                                         {
                                             // Uninitialized values are skipped so action never
                                             // receives a value the sensor has not yet supplied.
                                             if (dataValue.DataValueState == DataValueState.VALUE_UNITIALIZED)
                                                 return;

                                             // Only ActualValue changes pass; other property
                                             // notifications from the same value are ignored.
                                             if (e.PropertyName != "ActualValue")
                                                 return;

                                             // ActualValue is read when the event fires, so action
                                             // gets the value current at that moment.
                                             action(dataValue.ActualValue);
                                         };
        }

        #endregion
    }
}
