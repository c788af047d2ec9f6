using System;
using System.Collections.Generic;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.Model.UserProfiles;
using BelveTor.Model.Inspections;
using BelveTor.Model.DataExport;
using BelveTor.Model.IndustrialProtocols;
using System.Collections.ObjectModel;

namespace BelveTor.Services
{
    /// <summary>
    /// Whole-sensor control surface: inspections, tools, device settings, maps, profiles and child
    /// services, on top of the inspection notifier.
    /// </summary>
    public interface ISensorController : IInspectionNotifier
    {
        #region Sensor Controller Service State Events
        // Notifications from the ScopController's internal protocol classes for the Sensor as a whole (and its channels), 
        // whereas from the perspective of the consumer the must useful service state would be whether or not we are currently 
        // interacting with the inspection itself.
        event EventHandler<SensorSessionServiceEventArgs> ServiceStateUpdated;
        #endregion

        #region Service Failure
        /// <summary>
        /// Raised when a service fails, separately from ordinary state updates.
        /// </summary>
        event EventHandler<ServiceFailureEventArgs> ServiceFailure;
        #endregion

        /// <summary>
        /// These changesets are pipe lined. The view model consumes new one after 
        /// it is finished with current one.
        /// </summary>
        bool ReceiveChangeSets { set; }

        /// <summary>
        /// Notifies the availability of new Device Settings
        /// </summary>
        event EventHandler<ChangeSetNotifierEventArgs> NewDeviceSettingsReceived;

        /// <summary>
        /// Notifies the availability of new Inspection Definition
        /// </summary>
        event EventHandler<ChangeSetNotifierEventArgs> NewInspectionDefinitionReceived;

        /// <summary>
        /// Notifies the availability of new inspection inputs
        /// </summary>
        event EventHandler<ChangeSetNotifierEventArgs> NewInspectionInputsReceived;

        /// <summary>
        /// Notifies that a new CapturedInspection has been frozen during a "Preview" operation 
        /// </summary>
        event EventHandler CapturedInspectionFrozenForPreview;

        /// <summary>
        /// Notifies that a new CapturedInspection has been frozen during a "Teach" operation 
        /// </summary>
        event EventHandler CapturedInspectionFrozenForTeach;

        /// <summary>
        /// Notifies that the request for a Background Preview has been aborted
        /// </summary>
        event EventHandler BackgroundPreviewAborted;

        /// <summary>
        /// Notifies that the request for a Teach Image Capture has been aborted
        /// </summary>
        event EventHandler BackgroundTeachAborted;

        /// <summary>
        /// Notify when a new background inspection has been received in response to a freeze operation
        /// </summary>
        event EventHandler<BackgroundInspectionCaptureServiceEventArgs> BackgroundInspectionReceived;

        #region ImageLoader

        /// <summary>
        /// Obtains the maximum FOV width supported by the sensor.
        /// </summary>
        int FOVMaximumWidth { get; }

        /// <summary>
        /// Obtains the maximum FOV height supported by the sensor.
        /// </summary>
        int FOVMaximumHeight { get; }

        /// <summary>
        /// Obtains the Bits per Pixel value
        /// </summary>
        Integer32Value BitsPerPixelValue { get; }

        /// <summary>
        /// Returns the boolean value indicating whether the device supports color or not.
        /// </summary>
        BooleanValue SupportsColorValue { get; }

        /// <summary>
        /// Requests an image capture from the sensor.
        /// </summary>
        void Snap();
        /// <summary>
        /// Sends image files to the sensor; ValidateImageRequired selects whether they are
        /// validated first.
        /// </summary>
        void PushImagesToSensor(string [] imageFileNames, bool ValidateImageRequired);

        /// <summary>
        /// Obtains a reference to the Image Loader object maintained by the Sensor Controller Service
        /// </summary>
        ImageLoader ImageLoader { get; }

        #endregion

        /// <summary>
        ///  Teaches the sensor, and uses a freeze protocol to make sure we have the correct captured inspection
        /// </summary>
        void Teach(uint ToolIndex);


        #region Product Operations

        /// <summary>
        /// Check if it is allowed to change the product from the current inspection.
        /// </summary>
        bool IsProductChangeAllowed();

        /// <summary>
        /// Change a product by name
        /// </summary>
        /// <param name="inspectionName">Name of the inspection to change to</param>
        void ProductChange(string inspectionName);

        /// <summary>
        /// Change a product by inspection number
        /// </summary>
        /// <param name="inspectionNumber">Number of the inspection to change to</param>
        void ProductChange(UInt16 inspectionNumber);
        #endregion
        
        #region InspectionOperations
        /// <summary>
        /// Returns the ToolBox, from which the user may select a set of tools to add to the current inspection.
        /// </summary>
        ObservableCollection<ToolBoxEntry> ToolBox { get; }

        /// <summary>
        /// True when the current inspection can accept no more tools.
        /// </summary>
        bool IsMaxToolsReached { get; }

        /// <summary>
        /// Get the Inspection Directory data value.
        /// </summary>
        InspectionInfoListValue InspectionDirectory { get; }

        /// <summary>
        /// Starts publishing inspection logs; AbortPublishInspectionLogs stops a publish in
        /// progress.
        /// </summary>
        void PublishInspectionLogs();

        void AbortPublishInspectionLogs();

        /// <summary>
        /// Discards the inspection logs held for publishing.
        /// </summary>
        void FlushInspectionLogs();

        /// <summary>
        /// Sensor values that describe inspection log capture: total count, queue mode, collection
        /// filter and slot number.
        /// </summary>
        Integer32Value InspectionLogsTotalCapturedValue { get; }
        
        EnumerationValue InspectionLogsQueueModeValue { get; }
        
        EnumerationValue InspectionLogsCollectionFilterValue { get; }
        
        Uint16Value InspectionLogsCollectSlotNumberValue { get; }

        /// <summary>
        /// Adds a new inspection. The user is prompted to select an inspection number and a name.
        /// </summary>        
        void AddInspection(Action<CommandValueException> onComplete);

        /// <summary>
        /// Adds a new inspection to a specific number.
        /// </summary>
        void AddNewInspection(ushort inspectionNumber, string inspectionName, Action<CommandValueException> onComplete = null);

        /// <summary>
        /// Removes the specified inspection
        /// </summary>
        void RemoveInspection(UInt16 inspectionNumber, Action<CommandValueException> onComplete);

        /// <summary>
        /// Removes the specified inspections
        /// </summary>
        void RemoveInspections(IEnumerable<UInt16> inspectionNumbers, Action<CommandValueException> onComplete);        

        /// <summary>
        /// Download a stored inspection and return a byte array containing the data.
        /// </summary>
        /// <param name="inspectionNumber">Inspection to download</param>
        /// <returns>Returns a byte array representing the inspection.</returns>
        byte[] DownloadInspection(UInt16 inspectionNumber);

        /// <summary>
        /// Upload an inspection to a specific number
        /// </summary>
        /// <param name="inspectionNumber">Inspection number to upload to</param>
        /// <param name="buffer">a byte array contain the inspection data</param>
        MaintenanceOperationEventType UploadInspection(UInt16 inspectionNumber, byte[] buffer);

        /// <summary>
        /// Copies an inspection
        /// </summary>
        /// <param name="onComplete"> Optional action to perform when operation completes successfully or with an error</param>
        /// <returns>True if the inspection is copied</returns>
        bool CopyInspection(UInt16 srcInspectionNumber, UInt16 destInspectionNumber, string newName, Action<CommandValueException> onComplete);

        /// <summary>
        /// Moves an inspection to a new slot number on the device
        /// </summary>
        /// <returns>True if the inspection is Moved</returns>
        bool MoveInspection(UInt16 srcInspectionNumber, UInt16 destInspectionNumber);

        /// <summary>
        /// Renames an inspection
        /// </summary>
        /// <param name="onComplete"> Optional action to perform when operation completes successfully or with an error</param>
        /// <returns>True if the inspection is Renamed</returns>
        bool RenameInspection(UInt16 inspectionNumber, string newName, Action<CommandValueException> onComplete);

        /// <summary>
        /// Name and number of the current inspection as sensor values.
        /// </summary>
        StringValue InspectionNameValue { get; }
        Integer32Value InspectionNumberValue { get; }

        /// <summary>
        /// True once an inspection has been received from the sensor.
        /// </summary>
        bool IsinspectionReceived { get; }
        #endregion


        #region ToolOperations
        /// <summary>
        /// Adds a tool to the current inspection when tool type name is known
        /// </summary>
        void AddTool(string toolTypeName);

        /// <summary>
        /// Removes a tool from the current inspection
        /// </summary>
        void RemoveTool(int toolIndex);

        /// <summary>
        /// Removes all tools from the current inspection after a specific tool.
        /// </summary>
        void RemoveAllToolsFrom(int toolIndex);

        /// <summary>
        /// Copies a tool into the current inspection at the next location after the specified tool.
        /// </summary>
        void CopyTool(int toolIndex);

        /// <summary>
        /// Move a tool into a new position in the tool list.
        /// </summary>
        /// <param name="sourceToolIndex">Source index</param>
        /// <param name="targetToolIndex">Target index</param>
        void MoveTool(int sourceToolIndex, int targetToolIndex);

        /// <summary>
        /// Get or set the available tool list value
        /// </summary>
        EnumListValue AvailableToolListValue { get; }

        #endregion

        /// <summary>
        /// Append Tool Definition Data Values to Sensor Controller
        /// </summary>
        void AppendToolDataValues(Tool tool);

        /// <summary>
        /// Attach Inspection Data Values when Inspection Definition is Received
        /// </summary>
        void AttachInspectionDataValues();

        /// <summary>
        /// Detach Inspection Data Values
        /// </summary>
        void DetachInspectionDataValues();

        /// <summary>
        /// This controls whether or not the Sensor Controller actually 
        /// writes input to the actual sensor or only commits changes
        /// locally. It is set to false by the "ServerImageSource" in 
        /// the case of running on a unit with a Vidi license only
        /// </summary>
        bool AllowWritesToServer { get; set; }

        /// <summary>
        /// Clears the accumulated results of the current inspection.
        /// </summary>
        void ResetInspectionResults();

        #region Device Settings

        /// <summary>
        /// Get the series id, as returned by sensor.
        /// </summary>
        StringValue SeriesIDValue { get; }

        /// <summary>
        /// Get the family id, as returned by sensor.
        /// </summary>
        StringValue FamilyIDValue { get; }

        /// <summary>
        /// Get the serial number id, as returned by sensor.
        /// </summary>
        StringValue SerialNumberValue { get; }

        /// <summary>
        /// Get the platform id, as returned by sensor.
        /// </summary>
        Uint32Value PlatformNumericIdValue { get; }

        /// <summary>
        /// Get the platform version, as returned by sensor.
        /// </summary>
        Uint32Value PlatformVersionValue { get; }

        /// <summary>
        /// Get the boot count, as returned by sensor.
        /// </summary>
        Integer32Value BootCountValue { get; }

        /// <summary>
        /// Global CRC value; read it only when SupportsGlobalCRC is true.
        /// </summary>
        Uint32Value GlobalCRCValue { get; }

        bool SupportsGlobalCRC { get; }

        /// <summary>
        /// Whether the platform has the minimum hold ready time settings exposed below.
        /// </summary>
        bool SupportsMinHoldReadyTime { get; }

        /// <summary>
        /// Gets a flag that indicates the sensor platform supports string inputs
        /// </summary>
        bool SupportsInputString { get; }

        /// <summary>
        /// Get the Hour Count, as returned by sensor.
        /// </summary>
        Integer32Value HourCountValue { get; }

        /// <summary>
        /// Get the Up Time, as returned by sensor.
        /// </summary>
        TimeStampValue UptimeValue { get; }

        /// <summary>
        /// Get the Model Number, as returned by sensor.
        /// </summary>
        StringValue ModelNumberValue { get; }

        /// <summary>
        /// Get the Name, as returned by sensor.
        /// </summary>
        StringValue NameValue { get; }

        /// <summary>
        /// Get the Firmware Version, as returned by sensor.
        /// </summary>
        StringValue FirmwareVersionValue { get; }

        /// <summary>
        /// Get the Build Number, as returned by sensor.
        /// </summary>
        StringValue BuildNumberValue { get; }

        /// <summary>
        /// Get the Release Type, as returned by sensor.
        /// </summary>
        StringValue ReleaseTypeValue { get; }

        /// <summary>
        /// Gets the Release Label, as returned by sensor.
        /// </summary>
        StringValue ReleaseLabelValue { get; }

        /// <summary>
        /// Network settings as reported by the sensor; EthernetSettingsUpdate changes them.
        /// </summary>
        StringValue IPAddressValue { get; }

        StringValue MACAddressValue { get; }

        StringValue SubnetMaskValue { get; }

        StringValue GatewayValue { get; }

        /// <summary>
        /// Link speed settings: the configured maximum, the choices allowed and the speed in use
        /// now.
        /// </summary>
        EnumerationValue MaxNegotiationSpeedValue { get; }

        EnumListValue AllowedMaxNegotiationSpeedListValue { get; }

        EnumerationValue CurrentNegotiationSpeedValue { get; }

        /// <summary>
        /// Bandwidth limit value; used only when SupportsVMBandwidthLimit is true.
        /// </summary>
        Integer32Value VMBandwidthLimit { get; }

        bool SupportsVMBandwidthLimit { get; }

        /// <summary>
        /// Get all Device Settings DataValues
        /// </summary>
        List<DataValue> DeviceSettingsDataValues { get; }

        /// <summary>
        /// Get the startup inspection number, the default inspection to load on reboot.
        /// </summary>
        Integer32Value StartupInspectionNumber { get; }

        /// <summary>
        /// Get the command that reloads the Industrial Ethernet Map from the sensor
        /// </summary>
        CommandValue IndustrialEthernetResetMapCommandValue { get; }

        /// <summary>
        /// Get the map data value
        /// </summary>
        ByteArrayValue IndustrialEthernetMapDataValue { get; }

        /// <summary>
        /// Gets a reference to the DataValue where the sensor stores the Industrial Ethernet Mapping Table.  This Data Value will
        /// be modified any time a change is made to the local IndustrialEthernetMap object (i.e. by setting a register to a particular
        /// data source).
        /// </summary>
        IndustrialEthernetMap IndustrialEthernetMap { get; }

        /// <summary>
        /// Get and set the industrial protocols mode, which is off, basic or advanced.
        /// </summary>
        EnumerationValue IndustrialProtocolsMode { get; }

        /// <summary>
        /// Get the command that reloads the DataExport Map from the Device
        /// </summary>
        CommandValue DataExportResetMapCommandValue { get; }

        /// <summary>
        /// Get the map data value
        /// </summary>
        ByteArrayValue DataExportMapDataValue { get; }

        /// <summary>
        /// Get the DataExportMap utility class that maintains a local DataExportMap as it is changed by the GUI,
        /// and can download it to or upload it from the device.
        /// </summary>
        DataExportMap DataExportMap { get; }
        #endregion

        #region User Profiles

        /// <summary>
        /// Get the UserProfileList utility class that maintains a list of UserProfiles. 
        /// </summary>
        UserProfile UserProfile { get; }

        /// <summary>
        /// Get the command that resets the user profiles features
        /// </summary>
        CommandValue UserProfileResetProfileCommandValue { get; }

        #endregion

        #region Configure Tab 
        /// <summary>
        /// Sets the Ethernet Settings
        /// </summary>
        void EthernetSettingsUpdate(string ipAddress, string subnetMask, string gateway, Action completionAction);

        /// <summary>
        /// Sets the FTP server Settings
        /// </summary>
        /// <param name="serverIPAddress">New IP Address</param>
        /// <param name="serverUserName">New username</param>
        /// <param name="serverPassword">New password</param>
        /// <param name="serverPassiveMode">New Passive Mode</param>
        void FTPServerSettingsUpdate(string serverIPAddress, Int32 serverPortNumber, string serverUserName, string serverPassword, bool serverPassiveMode, Int32 serverConnectionModeIndex, List<byte> folderName);

        #endregion

        /// <summary>
        /// Reset commands for the industrial Ethernet map, the data export map and the user profile
        /// features.
        /// </summary>
        void ResetIndustrialEthernetMap();

        void ResetDataExportMap();

        void ResetUserProfileFeatures();

        /// <summary>
        /// Calibration settings, with the modes and units the sensor accepts listed below.
        /// </summary>
        TransformSettings CalibrationSettings { get; set; }

        List<TransformModeType> AvailableCalibrationModes { get; }
        List<UnitsType> AvailableCalibrationUnits { get; }


        /// <summary>
        /// Is the sensor controller connected to an emulator
        /// </summary>
        bool IsEmulator { get; }
        /// <summary>
        /// Collect the device information about the sensor this sensor controller connects to, and populate the SensorFamily class
        ///  with which platforms and capabilities are actually allowed
        /// </summary>
        SensorFamily Family { get; }
        
        /// <summary>
        /// Gets a reference to the sensor's Digital IO list.
        /// </summary>
        IEnumerable<DIO_Info> DIO_InfoList { get; }
        /// <summary>
        /// Enable flag and value for the minimum hold ready time; gated by
        /// SupportsMinHoldReadyTime.
        /// </summary>
        BooleanValue MinimumHoldReadyTimeEnabled { get; }
        Uint32Value MinimumHoldReadyTime { get; }

        /// <summary>
        /// Set while the sensor reports a system error; ClearSystemError resets it.
        /// </summary>
        BooleanValue SystemErrorValue { get; }
        /// <summary>
        /// Child services owned by the controller for live status, live captures and requests.
        /// </summary>
        LiveDeviceStatusService LiveDeviceStatusService { get; }
        LiveInspectionCaptureService LiveInspectionCaptureService { get; }
        RequestHandlerService RequestHandlerService { get; }

        /// <summary>
        /// completionAction runs once the reboot request finishes.
        /// </summary>
        void RebootSensor(Action completionAction);
        void ClearSystemError();
        /// <summary>
        /// Clears the sensor's debug log; the log service receives a clear payload and empties its
        /// list.
        /// </summary>
        void ResetSystemDebugLog();

        // Sensor Debug Logs is turned off by default because there so much activity on an idle
        // sensor that implementation cannot see much of anything.
        BooleanValue EnableDebugInfoLogsValue { get; }
        /// <summary>
        /// Enables debug error logging on the sensor, alongside the info-level flag above.
        /// </summary>
        BooleanValue EnableDebugErrorLogsValue { get; }
        /// <summary>
        /// Raw calibration data and user calibration input, held as byte arrays.
        /// </summary>
        ByteArrayValue RWCCalibrations { get; }
        ByteArrayValue CalibrationUserInput { get; }
    }
}
