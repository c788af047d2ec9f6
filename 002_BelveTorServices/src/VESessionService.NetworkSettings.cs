/*
 * Adds to the sensor session the settings and diagnostics surface of this service. Ethernet and
 * FTP settings are pushed to the sensor by filling the pending parameters of a command value and
 * executing that command on the server; only the Ethernet path reports completion, through a
 * stored callback. Port numbers are checked against fixed values and ranges and against
 * ServicePortAssignments, and the result is a message key. Frame-rate and refresh-time figures
 * raise PropertyChanged only when they change. Dispose detaches this session from its sub-services
 * and stops their threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.UserProfiles;
using BelveTor.Model.Values;
using BelveTor.Model.DataExport;
using BelveTor.Services.SystemDebugLog;

namespace BelveTor.Services
{
    public partial class VESessionService : SessionService, ISensorController, IInspectionNotifier
    {
        /// <summary>
        /// Read-only pass-throughs to fields of this session. They return whatever the rest of the
        /// class has assigned to those fields.
        /// </summary>
        public IndustrialEthernetMap IndustrialEthernetMap
        {
            get { return _IndustrialEthernetMap; }
        }
        public EnumerationValue IndustrialProtocolsMode
        {
            get { return _IndustrialProtocolsMode ; }
        }

        public CommandValue DataExportResetMapCommandValue
        {
            get { return _DataExportResetMapCommandValue; }
        }
        public ByteArrayValue DataExportMapDataValue
        {
            get { return _DataExportMapDataValue; }
        }

        public DataExportMap DataExportMap
        {
            get { return _DataExportMap; }
        }

        public UserProfile UserProfile
        {
            get { return _UserProfile; }
        }

        /// <summary>
        /// Exposes the features-map reset command field under the profile reset name.
        /// </summary>
        public CommandValue UserProfileResetProfileCommandValue
        {
            get { return _UserProfileResetFeaturesMapCommandValue; }
        }


        public TimeStampValue UptimeValue
        {
            get { return _UptimeValue; }
        }

        #region Ethernet Settings

        /// <summary>
        /// Stages the three addresses as pending command arguments, runs the update command on the
        /// server, and calls completionAction once the handler below sees the request complete.
        /// </summary>
        public void EthernetSettingsUpdate(string ipAddress, string subnetMask, string gateway, Action completionAction)
        {
            // The action is required because it is stored and invoked later from the completion
            // handler.
            if (completionAction == null)
            {
                throw new ArgumentNullException("completionAction");
            }

            // When the command value is not yet set, the call is logged and abandoned, and
            // completionAction is never invoked.
            if (_UpdateEthernetSettingsCommandValue == null)
            {
                Log.ErrorFormat("Trying to set {0} {1} {2} before method _UpdateEthernetSettingsCommandValue initialized", ipAddress, subnetMask, gateway);
                return;
            }

            // Each result of the as cast is dereferenced without a check, so every named argument
            // must exist as a StringValue.
            StringValue ipStringValue = _UpdateEthernetSettingsCommandValue.GetParam("Sensor.Communications.Ethernet.UpdateSettings.Arguments.IPAddress") as StringValue;
            StringValue netMaskStringValue = _UpdateEthernetSettingsCommandValue.GetParam("Sensor.Communications.Ethernet.UpdateSettings.Arguments.SubnetMask") as StringValue;
            StringValue gwStringValue = _UpdateEthernetSettingsCommandValue.GetParam("Sensor.Communications.Ethernet.UpdateSettings.Arguments.Gateway") as StringValue;

            // These are only pending values; they reach the sensor when the command executes
            // below.
            ipStringValue.PendingValue = ipAddress;
            netMaskStringValue.PendingValue = subnetMask;
            gwStringValue.PendingValue = gateway;

            // The action is stored and the handler is attached before execution, so a completion
            // raised during ExecuteCommandOnServer still finds both.
            _EthernetSettingsCompletionAction = completionAction;
            _UpdateEthernetSettingsCommandValue.ClientRequestCompleted += OnUpdateEthernetSettingsClientRequestCompleted;
            _UpdateEthernetSettingsCommandValue.ExecuteCommandOnServer();
        }


        /// <summary>
        /// Detaches itself so it runs once per request, then invokes the stored action and clears
        /// it. A later completion with no stored action does nothing.
        /// </summary>
        void OnUpdateEthernetSettingsClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
        {
            if (_UpdateEthernetSettingsCommandValue != null)
            {
                _UpdateEthernetSettingsCommandValue.ClientRequestCompleted -= OnUpdateEthernetSettingsClientRequestCompleted;
            }

            if (_EthernetSettingsCompletionAction != null)
            {
                _EthernetSettingsCompletionAction();
                _EthernetSettingsCompletionAction = null;
            }
        }

        /// <summary>
        /// Uses the same staging pattern as the Ethernet update, but it registers no completion
        /// handler and returns as soon as the command has been sent.
        /// </summary>
        public void FTPServerSettingsUpdate(string serverIPAddress, int serverPortNumber, string serverUserName, string serverPassword, bool serverPassiveMode, int serverConnectionModeIndex, List<byte> serverFolderName)
        {
            if (_UpdateFTPServerSettingsCommandValue == null)
            {
                // The password is written to the log as a fixed mask rather than its value.
                Log.ErrorFormat("Trying to set {0} {1} {2} {3} {4} {5} before method _UpdateFTPServerSettingsCommandValue initialized", serverIPAddress, serverPortNumber, serverUserName, "****", serverPassiveMode, serverFolderName.ToString());
                return;
            }

            StringValue ipStringValue = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerIPAddress") as StringValue;
            Integer32Value portNumberValue = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerPortNumber") as Integer32Value;
            StringValue userNameStringValue = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerUsername") as StringValue;
            StringValue passwordStringValue = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerPassword") as StringValue;
            BooleanValue passiveModeBooleanValue = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerPassiveMode") as BooleanValue;
            EnumerationValue conectionModeEnumerationValue = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ConnectionMode") as EnumerationValue;



            // The folder argument is looked up and filled only when the sensor's feature flags
            // support it. Otherwise serverFolderName is not sent.
            if (_FeatureFlags.SupportsFeatureFTPFolder)
            {
                ByteArrayValue ftpFolderByteArrayValue = _UpdateFTPServerSettingsCommandValue.GetParam("Sensor.Communications.FTP.UpdateServerSettings.Arguments.ServerFolderName") as ByteArrayValue;
                ftpFolderByteArrayValue.PendingValue = serverFolderName;
            }
            ipStringValue.PendingValue = serverIPAddress;
            portNumberValue.PendingValue = serverPortNumber;
            userNameStringValue.PendingValue = serverUserName;
            passwordStringValue.PendingValue = serverPassword;
            passiveModeBooleanValue.PendingValue = serverPassiveMode;
            // The index picks an entry from the list of possible connection modes. Example: index
            // 0 selects the first entry. An index outside the list throws
            // ArgumentOutOfRangeException from the List indexer.
            conectionModeEnumerationValue.PendingValue = _FTPServerConnectionMode.PossibleEntries.ToList()[serverConnectionModeIndex];

            _UpdateFTPServerSettingsCommandValue.ExecuteCommandOnServer();

        }
        #endregion

        /// <summary>
        /// Reads and writes go straight to the request handler service, and this property raises no
        /// PropertyChanged of its own.
        /// </summary>
        public bool AllowWritesToServer
        {
            get { return _RequestHandlerService.AllowWritesToServer; }
            set { _RequestHandlerService.AllowWritesToServer = value; }
        }

        public LiveDeviceStatusService LiveDeviceStatusService
        {
            get
            {

                return _LiveDeviceStatusService;
            }
        }
        /// <summary>
        /// This property and InspectionCaptureService return the same field, so both give the same
        /// service object.
        /// </summary>
        public LiveInspectionCaptureService LiveInspectionCaptureService
        {
            get { return _InspectionCaptureService; }
        }

        public RequestHandlerService RequestHandlerService
        {
            get { return _RequestHandlerService; }
        }

        public LiveInspectionCaptureService InspectionCaptureService
        {
            get { return _InspectionCaptureService; }
        }
        public InspectionLogsCaptureService InspectionLogsCaptureService
        {
            get { return _InspectionLogsCaptureService; }
        }

        public SystemDebugLogService SystemDebugLogService
        {
            get { return _SystemDebugLogService; }
        }
        public ChannelStatus ChannelStatusSensorDiscovery
        {
            get { return _ChannelStatusSensorDiscovery; }
        }

        // IInspectionNotifier
        public bool IsinspectionReceived
        {
            // Always returns false, whatever this session has received.
            get
            {
                return false;
            }
        }


        /// <summary>
        /// This setter and the three frame-rate setters below raise PropertyChanged only when the
        /// new value compares unequal. Example: setting 29.5 twice notifies once. Because NaN never
        /// equals itself, repeated NaN values notify every time.
        /// </summary>
        public double InspectedFramesPerSecond
        {
            get { return _InspectedFramesPerSecond; }
            set
            {
                if (value != _InspectedFramesPerSecond)
                {
                    _InspectedFramesPerSecond = value;
                    FirePropertyChanged("InspectedFramesPerSecond");
                }
            }
        }

        public double PublishedFramesPerSecond
        {
            get { return _PublishedFramesPerSecond; }
            set
            {
                if (value != _PublishedFramesPerSecond)
                {
                    _PublishedFramesPerSecond = value;
                    FirePropertyChanged("PublishedFramesPerSecond");
                }
            }
        }

        public double RenderThreadFramesPerSecond
        {
            get { return _RenderThreadFramesPerSecond; }
            set
            {
                if (value != _RenderThreadFramesPerSecond)
                {
                    _RenderThreadFramesPerSecond = value;
                    FirePropertyChanged("RenderThreadFramesPerSecond");
                }
            }
        }

        public double UIThreadFramesPerSecond
        {
            get { return _UIThreadFramesPerSecond; }
            set
            {
                if (value != _UIThreadFramesPerSecond)
                {
                    _UIThreadFramesPerSecond = value;
                    FirePropertyChanged("UIThreadFramesPerSecond");
                }
            }
        }

        /// <summary>
        /// This setter and the two refresh-time setters below follow the same change-only rule.
        /// Nothing ties min, average and max to each other.
        /// </summary>
        public int UIThreadRefreshMinMsec
        {
            get { return _UIThreadRefreshMinMsec; }
            set
            {
                if (value != _UIThreadRefreshMinMsec)
                {
                    _UIThreadRefreshMinMsec = value;
                    FirePropertyChanged("UIThreadRefreshMinMsec");
                }
            }
        }

        public int UIThreadRefreshMaxMsec
        {
            get { return _UIThreadRefreshMaxMsec; }
            set
            {
                if (value != _UIThreadRefreshMaxMsec)
                {
                    _UIThreadRefreshMaxMsec = value;
                    FirePropertyChanged("UIThreadRefreshMaxMsec");
                }
            }
        }

        public int UIThreadRefreshAvgMsec
        {
            get { return _UIThreadRefreshAvgMsec; }
            set
            {
                if (value != _UIThreadRefreshAvgMsec)
                {
                    _UIThreadRefreshAvgMsec = value;
                    FirePropertyChanged("UIThreadRefreshAvgMsec");
                }
            }
        }

        /********** COMMON VALUES **************/

        // 1026: Captured Image
        public static readonly uint CAPTURED_IMAGE_OBJECT_ID = 1026;


        /// <summary>
        /// Returns false with the key of the first rule the port matches, checked in the order
        /// written. The order decides which message is reported when rules overlap. If no rule
        /// matches, it returns true with the empty text key. Examples: 80 yields the well-known
        /// key, 34963 the Semi key, and 38530 the conflict key.
        /// </summary>
        public bool IsPortNumberOkToUse(uint portNum, out TextKey msgKey)
        {
            // http://en.wikipedia.org/wiki/Port_%28computer_networking%29

            if (portNum >= 0 && portNum <= 1024)
            {
                // The range 0 through 1024 is inclusive. Because portNum is unsigned, its lower
                // bound always holds.
                msgKey = TextKey.IDS_SystemSettingsError_IpAddressPort_WellKnown;
                return false;
            }

            if (portNum == 502)
            {
                msgKey = TextKey.IDS_SystemSettingsError_IpAddressPort_Semi;
                return false;
            }

            if (portNum == 2222)
            {
                msgKey = TextKey.IDS_SystemSettingsError_IpAddressPort_Semi;
                return false;
            }

            if (portNum == 44818)
            {
                msgKey = TextKey.IDS_SystemSettingsError_IpAddressPort_Semi;
                return false;
            }

            // Both ends of the range are inclusive, so 34962, 34963 and 34964 are all refused with
            // the Semi key.
            if (portNum >= 34962 && portNum <= 34964)
            {
                msgKey = TextKey.IDS_SystemSettingsError_IpAddressPort_Semi;
                return false;
            }
            if (portNum == 49162)
            {
                msgKey = TextKey.IDS_SystemSettingsError_IpAddressPort_Semi;
                return false;
            }


            // The range covers the four ports 38536 to 38539 inclusive. Together with 38534 and
            // 38528 to 38533 below, it reports a conflict with another VS.
            if (portNum >= 38536 && portNum <= 38539)
            {
                msgKey = TextKey.IDS_SystemSettingsError_ConflictAnotherVS;
                return false;
            }
            if (portNum == 38534)
            {
                msgKey = TextKey.IDS_SystemSettingsError_ConflictAnotherVS;
                return false;
            }


            if (portNum >= 38528 && portNum <= 38533)
            {
                msgKey = TextKey.IDS_SystemSettingsError_ConflictAnotherVS;
                return false;
            }
            // These three ports are compared against named assignments whose values are set in
            // ServicePortAssignments, not here.
            if (portNum == ServicePortAssignments.MemoryMonitorChannel)
            {
                msgKey = TextKey.IDS_SystemSettingsError_ConflictAnotherVS;
                return false;
            }

            if (portNum == ServicePortAssignments.IEDiagnosticsChannel)
            {
                msgKey = TextKey.IDS_SystemSettingsError_ConflictAnotherVS;
                return false;
            }

            if (portNum == ServicePortAssignments.SoftwareScopeChannel)
            {
                msgKey = TextKey.IDS_SystemSettingsError_ConflictAnotherVS;
                return false;
            }

            if ((portNum >= 38519 && portNum <= 38523) || (portNum == ServicePortAssignments.DiscoveryRedirectChannel))
            {
                msgKey = TextKey.IDS_SystemSettingsError_ConflictAnotherVS;
                return false;
            }


            // This is an inclusive span between two assignments, and it matches nothing if
            // AdminCommandChannel is greater than LiveInspectionChannel.
            if (portNum >= ServicePortAssignments.AdminCommandChannel && portNum <= ServicePortAssignments.LiveInspectionChannel)
            {
                msgKey = TextKey.IDS_SystemSettingsError_ConflictAnotherVS;
                return false;
            }

            if (portNum == ServicePortAssignments.SensorDiscoveryDefaultPortNum)
            {
                msgKey = TextKey.IDS_SystemSettingsError_ConflictAnotherVS;
                return false;
            }

            // The upper limit is checked last, so a port above 65535 gets the Limit key only if
            // none of the earlier values matched it.
            if (portNum > 65535)
            {
                msgKey = TextKey.IDS_SystemSettingsError_IpAddressPort_Limit;
                return false;
            }

            // The out parameter must be assigned on every path, so success also sets a key, the
            // empty text key.
            msgKey = TextKey.IDS_CommonText_Empty;
            return true;
        }


        public override void Dispose()
        {
            // Event subscribers of this session are cleared first, so nothing raised during
            // teardown reaches outside listeners.
            CapturedInspectionReceived = null;
            NewDeviceSettingsReceived = null;
            NewInspectionDefinitionReceived = null;

            // Every sub-service field is dereferenced without a null check, so all of them must
            // have been created before Dispose runs.
            _DeviceDictionaryService.ServiceEvent -= OnServiceEvent;
            _LayoutDictionaryService.ServiceEvent -= OnServiceEvent;
            _RequestHandlerService.ServiceEvent -= OnServiceEvent;
            _ChangeSetCaptureService.ServiceEvent -= OnServiceEvent;
            _SystemDebugLogService.ServiceEvent -= OnServiceEvent;
            _InspectionCaptureService.ServiceEvent -= OnServiceEvent;
            _InspectionLogsCaptureService.ServiceEvent -= OnServiceEvent;
            _LiveDeviceStatusService.ServiceEvent -= OnServiceEvent;
            _BackgroundInspectionCaptureService.ServiceEvent -= OnServiceEvent;

            _DeviceDictionaryService.DictionaryEvent -= OnDeviceDictionaryEvent;
            _LayoutDictionaryService.DictionaryEvent -= OnLayoutDictionaryEvent;

            _InspectionCaptureService.NewCapturedInspectionReceived -= OnCapturedInspectionReceived;
            _InspectionCaptureService.CapturedInspectionFrozenForPreview -= OnCapturedInspectionFrozenForPreview;
            _InspectionCaptureService.CapturedInspectionFrozenForTeach -= OnCapturedInspectionFrozenForTeach;
            _RequestHandlerService.PropertyChanged -= OnRequestHandlerPropertyChanged;
            _ChangeSetCaptureService.NewDeviceSettingsReceived -= OnNewDeviceSettingsReceived;
            _ChangeSetCaptureService.NewInspectionDefinitionReceived -= OnNewInspectionDefinitionReceived;
            _ChangeSetCaptureService.NewInspectionInputsReceived -= OnNewInspectionInputsReceived;

            _BackgroundInspectionCaptureService.BackgroundInspectionReceived -= OnBackgroundInspectionReceived;
            _BackgroundInspectionCaptureService.BackgroundPreviewAborted -= OnBackgroundPreviewAborted;
            _BackgroundInspectionCaptureService.BackgroundTeachAborted -= OnBackgroundTeachAborted;

            // Clearing the frame locker leaves the request handler without its reference to a
            // locker from this session.
            _RequestHandlerService.FrameLocker = null;

            // The state handler is detached before the command port thread is stopped, so port
            // state changes during shutdown are no longer handled here.
            _CommandPort.PortStateEvent -= OnCommandPortStateEvent;
            _CommandPort.StopThread();

            // Threads are stopped only after every handler above has been removed, so events these
            // services raise while stopping no longer call back into this session.
            _LiveDeviceStatusService.StopThreads();
            _SystemDebugLogService.StopThreads();
            _ChangeSetCaptureService.StopThreads();
            _InspectionCaptureService.StopThreads();
            _BackgroundInspectionCaptureService.StopThreads();
            _InspectionLogsCaptureService.StopThreads();
        }

        /// <summary>
        /// A logger per class, named after the declaring type found through reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
