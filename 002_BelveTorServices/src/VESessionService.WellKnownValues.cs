/*
 * Looks up the sensor's named data values by dotted path and keeps each one in a typed field of
 * the session service. Several groups are only looked up when a matching `_FeatureFlags` switch is
 * on, so those fields stay unassigned here when a feature is absent. The method then appends many
 * of the same values, in a fixed order, to `_DeviceSettingsDataValues`, using the same flags so
 * that the list only holds values that were fetched. Finally, when the active descriptor is a
 * `SensorDescriptor`, it binds identity and network strings to that descriptor. It needs `Sensor`,
 * `_FeatureFlags`, `_DeviceSettingsDataValues` and `_UserProfile` to exist before it runs.
 */
using System;
using log4net;
using BelveTor.Model;
using BelveTor.Model.DataExport;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Values;
using BelveTor.Networking;

namespace BelveTor.Services
{
    public partial class VESessionService : Services.SessionService, ISensorController, IInspectionNotifier
    {
        /// <summary>
        /// Must be called after `Sensor` is assigned. It also appends to
        /// `_DeviceSettingsDataValues` without clearing it, so calling it twice on the same list
        /// would add every value a second time. Each lookup result is cast directly to the field's
        /// value type. If a path returns an object of another type, the cast throws
        /// `InvalidCastException` and the method stops partway, leaving every later field
        /// unassigned.
        /// </summary>
        private void BindToWellKnownValues()
        {
            // Guards the precondition: without a sensor there is nothing to look values up from,
            // so the method fails at once with a plain `Exception` instead of a
            // `NullReferenceException` on the first lookup.
            if (Sensor == null)
            {
                throw (new Exception("Attempt to bind well known values before sensor created"));
            }

            // Command values come first: the trigger, history reset, product change by name or
            // number, and the log lock, publish, abort and flush operations. Each field keeps the
            // value object returned for its path, so later reads and commands go through that same
            // object.
            this._TriggerImmediateCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Components.Trigger.TriggerImmediate");
            this._InspectionResultsResetCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Inspection.History.Reset");
            this._ProductChangeByNameCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.ProductChange.ChangeByName");
            this._ProductChangeByNumberCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.ProductChange.ChangeByNumber");
            this._InspectionLogsPauseCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Logs.Operations.Lock");
            this._InspectionLogsPublishCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Logs.Operations.PushToClient");
            this._InspectionLogsAbortPublishCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Logs.Operations.AbortPublish");
            this._InspectionLogsFlushCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Logs.Operations.Flush");
            // Log settings mix several value types: an `Integer32Value` capture count,
            // enumerations for queue mode, filter and capture limit, and a `Uint16Value` slot
            // number. A wrong type at any path throws at its cast.
            this._InspectionLogsTotalCapturedValue = (Integer32Value)this.Sensor.GetDataValue("Sensor.Logs.Info.TotalCaptures");
            this._InspectionLogsQueueModeValue = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Logs.QueueMode");
            this._InspectionLogsCollectionFilterValue = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Logs.CollectionFilter");
            this._InspectionLogsCollectSlotNumberValue = (Uint16Value)this.Sensor.GetDataValue("Sensor.Logs.CollectSlotNumber");
            this._InspectionLogsCaptureLimit = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Logs.CaptureLimit");
            // The product change group holds the inspection directory list, the current inspection
            // name and number, and commands to add, copy, move, rename, download and remove
            // inspections. The name and number values are later pinned near the top of the device
            // settings list.
            this._InspectionDirectoryValue = (InspectionInfoListValue)this.Sensor.GetDataValue("Sensor.System.ProductChange.InspectionDirectory");
            this._InspectionNameValue = (StringValue)this.Sensor.GetDataValue("Sensor.Inspection.Inputs.Name");
            this._InspectionNumberValue = (Integer32Value)this.Sensor.GetDataValue("Sensor.Inspection.Inputs.Number");
            this._ModelNumberValue = (StringValue)this.Sensor.GetDataValue("Sensor.Info.Device.Model");
            this._RemoveInspectionCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.ProductChange.RemoveInspection");
            this._AddInspectionCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.ProductChange.AddInspection");
            this._AddNewInspectionCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.ProductChange.AddNewInspection");
            this._DownloadInspectionCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.ProductChange.DownloadInspection");
            this._CopyInspectionCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.ProductChange.CopyInspection");
            this._MoveInspectionCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.ProductChange.MoveInspection");
            this._RenameInspectionCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.ProductChange.ChangeInspectionName");
            this._StartupInspectionNumberValue = (Integer32Value)this.Sensor.GetDataValue("Sensor.System.ProductChange.StartupInspectionNumber");

            // The tool list is cast through the fully qualified `Model.Values.EnumListValue`; the
            // same form is used for the allowed negotiation speed list further down.
            this._AvailableToolListValue = (Model.Values.EnumListValue)this.Sensor.GetDataValue("Sensor.Inspection.AvailableToolList");
            this._AddToolCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Inspection.AddTool");
            this._RemoveToolCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Inspection.RemoveTool");
            this._RemoveAllToolsFromCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Inspection.RemoveAllToolsFrom");
            this._CopyToolCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Inspection.CopyTool");
            this._MoveToolCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Inspection.MoveTool");
            this._SeriesIDValue = (StringValue)this.Sensor.GetDataValue("Sensor.Info.Device.SeriesID");
            this._FamilyIDValue = (StringValue)this.Sensor.GetDataValue("Sensor.Info.Device.FamilyID");
            this._SerialNumberValue = (StringValue)this.Sensor.GetDataValue("Sensor.Info.Device.SerialNumber");

            // The platform ID, platform version and compatible platform versions are only looked
            // up when the sensor reports that it includes them. Otherwise these three fields are
            // not set by this method.
            if (_FeatureFlags.SupportsIncludingPlaformVersionsInSensorInfo)
            {
                this._PlatformNumericIdValue = (Uint32Value)this.Sensor.GetDataValue("Sensor.Info.Device.PlatformID");
                this._PlatformVersionValue = (Uint32Value)this.Sensor.GetDataValue("Sensor.Info.Device.PlatformVersion");
                this._CompatiblePlatformsValue = (ByteArrayValue)this.Sensor.GetDataValue("Sensor.Info.Device.CompatibleInspectionPlatformVersions");
            }

            // The boot and hour counters are read on every sensor. The live global CRC between
            // them is only read when the `SupportsGlobalCRC` flag, reached here through the
            // `FeatureFlags` member, is set.
            this._BootCountValue = (Integer32Value)this.Sensor.GetDataValue("Sensor.Info.History.BootCount");
            if(FeatureFlags.SupportsGlobalCRC)
            {
                this._globalCRCValue = (Uint32Value)this.Sensor.GetDataValue("Sensor.Info.Device.LiveGlobalCRC"); 
            }
            this._HourCountValue = (Integer32Value)this.Sensor.GetDataValue("Sensor.Info.History.HourCount");
            this._ResetSystemDebugLogCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.Logs.Debug.Reset");
            this._EnableDebugInfoLogsValue = (BooleanValue)this.Sensor.GetDataValue("Sensor.System.Logs.Debug.Filters.Information");
            this._EnableDebugErrorLogsValue = (BooleanValue)this.Sensor.GetDataValue("Sensor.System.Logs.Debug.Filters.Errors");
            this._SystemErrorValue = (BooleanValue)this.Sensor.GetDataValue("Sensor.System.Status.SystemError");
            this._RebootSensorCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.Reboot");
            // Camera auto exposure start, abort and undo, and barcode auto learn, are separate
            // command values under the inspection tools paths.
            this._StartAutoExposureCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Inspection.Tools.Camera.Operations.StartAutoExposure");
            this._AbortAutoExposureCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Inspection.Tools.Camera.Operations.AbortAutoExposure");
            this._UndoAutoExposureCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Inspection.Tools.Camera.Operations.UndoAutoExposure");
            this._BarcodeAutoLearnCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Inspection.Tools.Barcode.Operations.BarcodeAutoLearn");
            this._NameValue = (StringValue)this.Sensor.GetDataValue("Sensor.Info.Device.SensorName");
            this._FirmwareVersionValue = (StringValue)this.Sensor.GetDataValue("Sensor.Info.Device.FirmwareVersion");
            this._BuildNumberValue = (StringValue)this.Sensor.GetDataValue("Sensor.Info.Device.BuildNumber");
            this._ReleaseTypeValue = (StringValue)this.Sensor.GetDataValue("Sensor.Info.Device.ReleaseType");
            this._ReleaseLabelValue = (StringValue)this.Sensor.GetDataValue("Sensor.Info.Device.ReleaseLabel");
            // The Ethernet values are strings: IP address, MAC address, subnet mask and gateway.
            // The MAC, mask and gateway strings are parsed only in the descriptor bindings at the
            // end of this method.
            this._IPAddressValue = (StringValue)this.Sensor.GetDataValue("Sensor.Communications.Ethernet.IPAddress");            
            this._MACAddressValue = (StringValue)this.Sensor.GetDataValue("Sensor.Communications.Ethernet.MACAddress");
            this._SubnetMaskValue = (StringValue)this.Sensor.GetDataValue("Sensor.Communications.Ethernet.SubnetMask");
            this._GatewayValue = (StringValue)this.Sensor.GetDataValue("Sensor.Communications.Ethernet.Gateway");
            this._MaxNegotiationSpeedValue = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Ethernet.MaxNegotiationSpeed");
            this._AllowedMaxNegotiationSpeedListValue = (Model.Values.EnumListValue)this.Sensor.GetDataValue("Sensor.Communications.Ethernet.AllowedMaxNegotiationSpeedList");
            this._CurrentNegotiationSpeedValue = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Ethernet.CurrentNegotiationSpeed");
            // The bandwidth limit is read only under `SupportsVMBandwidthLimit`. The same flag
            // later decides whether it is appended as the last device settings entry.
            if (FeatureFlags.SupportsVMBandwidthLimit)
            {
                this._VMBandwidthLimit = (Integer32Value)this.Sensor.GetDataValue("Sensor.Communications.Ethernet.VMBandwidthLimit");
            }

            // Each of the five discrete I/O channels has four values: definition, pin, status and
            // cable color. They are fetched by kind across all five channels rather than channel
            // by channel.
            this._DIO1Definition = (DIO_DefinitionValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_1.Definition");
            this._DIO2Definition = (DIO_DefinitionValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_2.Definition");
            this._DIO3Definition = (DIO_DefinitionValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_3.Definition");
			
            this._DIO4Definition = (DIO_DefinitionValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_4.Definition");
            this._DIO5Definition = (DIO_DefinitionValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_5.Definition");
            
            this._DIO1Pin = (Integer16Value)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_1.Pin");
            this._DIO2Pin = (Integer16Value)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_2.Pin");
            this._DIO3Pin = (Integer16Value)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_3.Pin");

            this._DIO4Pin = (Integer16Value)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_4.Pin");
            this._DIO5Pin = (Integer16Value)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_5.Pin");
            
            this._DIO1Status = (EnumerationValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_1.Status");
            this._DIO2Status = (EnumerationValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_2.Status");
            this._DIO3Status = (EnumerationValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_3.Status");

            this._DIO4Status = (EnumerationValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_4.Status");
            this._DIO5Status = (EnumerationValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_5.Status");
            
            this._DIO1CableColor = (EnumerationValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_1.CableColor");
            this._DIO2CableColor = (EnumerationValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_2.CableColor");
            this._DIO3CableColor = (EnumerationValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_3.CableColor");
			
            this._DIO4CableColor = (EnumerationValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_4.CableColor");
            this._DIO5CableColor = (EnumerationValue)this.Sensor.GetDataValue("Sensor.IO.Discretes.DIO_5.CableColor");

			// Groups the four values of each channel into one `DIO_Info`, with the channel index 1
			// to 5 as the first argument. For example, the third entry holds `_DIO3Definition`,
			// `_DIO3Pin`, `_DIO3Status` and `_DIO3CableColor`. This must come after all twenty
			// lookups above, or the array would capture unassigned fields.
			_DIO_InfoList = new DIO_Info[]
			{
				new DIO_Info(1, _DIO1Definition, _DIO1Pin, _DIO1Status, _DIO1CableColor ),
				new DIO_Info(2, _DIO2Definition, _DIO2Pin, _DIO2Status, _DIO2CableColor ),
				new DIO_Info(3, _DIO3Definition, _DIO3Pin, _DIO3Status, _DIO3CableColor ),
				new DIO_Info(4, _DIO4Definition, _DIO4Pin, _DIO4Status, _DIO4CableColor ),
				new DIO_Info(5, _DIO5Definition, _DIO5Pin, _DIO5Status, _DIO5CableColor )
			};

            // The minimum hold ready time pair, an enable flag and a `Uint32Value` duration, is
            // only present under `SupportsMinHoldReadyTime`. The same flag guards adding the pair
            // to the settings list.
            if (_FeatureFlags.SupportsMinHoldReadyTime)
            {
                this._MinimumHoldReadyTimeEnabled = (BooleanValue)this.Sensor.GetDataValue("Sensor.IO.MinimumHoldReadyTimeEnabled");        
                this._MinimumHoldReadyTime = (Uint32Value)this.Sensor.GetDataValue("Sensor.IO.MinimumHoldReadyTime");
            }
            
			// These four image export values are read regardless of flags. The channel type and
			// FTP filename options that follow depend on `SupportsFeatureFTP`.
			this._ImageExportImageFilter = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.ImageFilter");
			this._ImageExportImageType = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.ImageType");
			this._ImageExportFrameTransmitControl = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FrameTransmitControl");
			this._ImageExportPortNumber = (Integer32Value)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.PortNumber");
			// Each `FTP_Filename_Use_*` boolean chooses whether one component goes into exported
			// file names. The GUI custom string is the only text value in the group.
			if (_FeatureFlags.SupportsFeatureFTP)
			{
				this._ImageExportChannelType = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.ChannelType");
				this._ImageExportFTPFileNameUseFrameNumber = (BooleanValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_FrameNumber");
				this._ImageExportFTPFileNameUseDeviceName = (BooleanValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_DeviceName");
				this._ImageExportFTPFileNameUseSlotNumber = (BooleanValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_SlotNumber");
				this._ImageExportFTPFileNameUseInspectionName = (BooleanValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_InspName");
				this._ImageExportFTPFileNameUsePassFail = (BooleanValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_PassFail");			
				this._ImageExportFTPFileNameUseGUICustomString = (BooleanValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_GUI_CustomString");
				this._ImageExportFTPFileNameGUICustomString = (StringValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_GUI_CustomString");
				this._ImageExportFTPFileNameUseIECustomString = (BooleanValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.ImageExport.FTP_Filename_Use_IE_CustomString");
			}
			// The FTP server address, port, user name, password, passive mode and connection mode
			// sit under the same `SupportsFeatureFTP` flag as the image export FTP options. Both
			// groups are therefore fetched together and later appended in one block.
			if (_FeatureFlags.SupportsFeatureFTP)
			{
				_FTPServerIPAddress = (StringValue)this.Sensor.GetDataValue("Sensor.Communications.FTP.ServerIPAddress");
				_FTPServerPortNumber = (Integer32Value)this.Sensor.GetDataValue("Sensor.Communications.FTP.ServerPortNumber");
				_FTPServerUserName = (StringValue)this.Sensor.GetDataValue("Sensor.Communications.FTP.ServerUsername");
				_FTPServerPassword = (StringValue)this.Sensor.GetDataValue("Sensor.Communications.FTP.ServerPassword");
				_FTPServerPassiveMode = (BooleanValue)this.Sensor.GetDataValue("Sensor.Communications.FTP.ServerPassiveMode");
				_FTPServerConnectionMode = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.FTP.ConnectionMode");
			}
			// The folder name has its own flag and is held as a `ByteArrayValue` rather than a
			// `StringValue`.
			if (_FeatureFlags.SupportsFeatureFTPFolder)
			{
				_FTPFolderName = (ByteArrayValue)this.Sensor.GetDataValue("Sensor.Communications.FTP.FolderName");
			}

			// Imager limits: maximum field of view width and height, bits per pixel, and whether
			// colour is supported. These are read on every sensor and are not added to the
			// settings list.
			this._FOVMaximumWidthValue = (Integer32Value)this.Sensor.GetDataValue("Sensor.Components.Imager.FOV.MaxWidth");
			this._FOVMaximumHeightValue = (Integer32Value)this.Sensor.GetDataValue("Sensor.Components.Imager.FOV.MaxHeight");
			this._BitsPerPixelValue = (Integer32Value)this.Sensor.GetDataValue("Sensor.Components.Imager.BitsPerPixel");
			this._SupportsColorValue = (BooleanValue)this.Sensor.GetDataValue("Sensor.Components.Imager.SupportsColor");
			
			// The industrial Ethernet mode, word format, string packing and string lengths are
			// enumerations read unconditionally. The Modbus unit ID 0 option below is flag
			// dependent.
			this._IndustrialProtocolsMode = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.Mode");
			this._IndustrialProtocolsWordFormat = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.WordFormat");
			this._IndustrialProtocolsStringPacking = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.StringPacking");
			this._IndustrialProtocolsStringLengths = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.StringLengths");
			if (_FeatureFlags.SupportsFeatureModbusUnitID0)
			{
				this._IndustrialProtocolsModbusUID0Enable = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.IndustrialEthernet.ModbusUID0Enable");
			}
            // The flex map reset command and the map bytes are only looked up when maps are
            // supported.
            if (_FeatureFlags.SupportsFeatureIndustrialEthernetMaps)
            {
                this._IndustrialEthernetResetMapCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Communications.IndustrialEthernetFlexMap.ResetMap");
                this._IndustrialEthernetMapDataValue = (ByteArrayValue)this.Sensor.GetDataValue("Sensor.Communications.IndustrialEthernetFlexMap.Map");

                // Builds the map wrapper from the byte value just fetched, so the lookup must
                // precede it.
                _IndustrialEthernetMap = new IndustrialEthernetMap(_IndustrialEthernetMapDataValue);
            }

            // Data export state, filter, port, transmit control, reset command and map bytes are
            // fetched together under `SupportsFeatureDataExport`.
            if (_FeatureFlags.SupportsFeatureDataExport)
            {
                this._DataExportChannel = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.State");
                this._DataExportFilter = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.ExportFilter");
                this._DataExportPortNumber = (Integer32Value)this.Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.PortNumber");
                this._DataExportFrameTransmitControl = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.FrameTransmitControl");
                this._DataExportResetMapCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.ResetMap");
                this._DataExportMapDataValue = (ByteArrayValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.Map");

                // `DataExportMap` takes both the map bytes and the export filter, so both lookups
                // must run before it is constructed.
                _DataExportMap = new DataExportMap(_DataExportMapDataValue, _DataExportFilter);
            }
            // The input string channel has a filter, a port, header and footer bytes, and a flag
            // that lets incoming strings act as a trigger source.
            if (_FeatureFlags.SupportsFeatureInputString)
            {
                this._InputStringFilter = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.InputString.InputStringFilter");
                this._InputStringPortNumber = (Integer32Value)this.Sensor.GetDataValue("Sensor.Communications.Channels.InputString.PortNumber");
                this._InputStringHeader = (ByteArrayValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.InputString.StringHeader");
                this._InputStringFooter = (ByteArrayValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.InputString.StringFooter");
                this._InputStringActAsTriggerSource = (BooleanValue)this.Sensor.GetDataValue("Sensor.Communications.Channels.InputString.ActAsTriggerSource");
            }
            // `IsUserProfileEnabled` is assigned here rather than an underscore field.
            // `_UserProfile` must already exist, because `UpdateUserProfile` is called on it as
            // soon as the profile bytes are fetched.
            if (_FeatureFlags.SupportsFeatureUserProfiles)
            {
                this.IsUserProfileEnabled = (BooleanValue) this.Sensor.GetDataValue("Sensor.Admin.UserProfiles.Enabled");
                this._UserProfileValue = (ByteArrayValue)this.Sensor.GetDataValue("Sensor.Admin.UserProfiles.UserProfileInfo");
                this._UserProfile.UpdateUserProfile(this._UserProfileValue);
                this._UserProfileResetFeaturesMapCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Admin.UserProfiles.Reset");
            }
            // Serial port baud rate, data bits, parity and stop bits are all enumerations, fetched
            // only when serial support is flagged.
            if (_FeatureFlags.SupportsFeatureSerialPort)
            {
                this._SerialPortBaudRate = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Serial.BaudRate");
                this._SerialPortDataBits = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Serial.DataBits");
                this._SerialPortParityControl = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Serial.ParityControl");
                this._SerialPortStopBits = (EnumerationValue)this.Sensor.GetDataValue("Sensor.Communications.Serial.StopBits"); }
            // The global transform bytes are read on every sensor and appended to the settings
            // list unconditionally. The edit, preview, apply, abort and calibrate commands and the
            // input and point data below depend on `SupportsFeatureCalibration`.
            this._CalibrationSettingsDataValue = (ByteArrayValue)this.Sensor.GetDataValue("Sensor.Calibration.GlobalTransform");
            if (_FeatureFlags.SupportsFeatureCalibration)
            {
                this._EditCalibrationCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Calibration.EditCalibration");
                this._AbortCalibrationCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Calibration.AbortCalibration");
                this._PreviewCalibrationCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Calibration.PreviewCalibration");
                this._ApplyCalibrationCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Calibration.ApplyCalibration");
                this._CalibrationUserInputDataValue = (ByteArrayValue)this.Sensor.GetDataValue("Sensor.Calibration.CalibrationUserInput");
                this._RWCCalibrationsDataValue = (ByteArrayValue)this.Sensor.GetDataValue("Sensor.Calibration.CalibrationPoints"); 
                this._CalibrateCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Calibration.Calibrate");
            }
			
			// The settings list is built in a fixed order. Each flag-gated block here mirrors a
			// fetch block above, so nothing is appended that was not looked up. With user profiles
			// on, the enabled flag and profile bytes become the first two entries.
			if(_FeatureFlags.SupportsFeatureUserProfiles)
			{
				//Pin user profiles Enabled before everything else
				_DeviceSettingsDataValues.Add( this.IsUserProfileEnabled );
				_DeviceSettingsDataValues.Add( this._UserProfileValue );
			}

			//PIN -- So this will not move (other than within VEInspectionSettings at the top)
			_DeviceSettingsDataValues.Add( this._InspectionNameValue );
			// The inspection name and number follow the profile entries, or are first when
			// profiles are off. For example, with profiles enabled the name is entry 2 and the
			// number entry 3, counting from 0.
			_DeviceSettingsDataValues.Add( _InspectionNumberValue );
            
			//The order of these pins should not change because we want
			//them in the same order as the GUI uses
			_DeviceSettingsDataValues.Add( _DIO1Definition );
			// The I/O entries are grouped by kind (five definitions, then five pins, five statuses
			// and five cable colours), giving 20 entries in a kind-major order rather than per
			// channel.
			_DeviceSettingsDataValues.Add( _DIO2Definition );
			_DeviceSettingsDataValues.Add( _DIO3Definition );
            _DeviceSettingsDataValues.Add(_DIO4Definition);
            _DeviceSettingsDataValues.Add(_DIO5Definition);
			_DeviceSettingsDataValues.Add( _DIO1Pin );
			_DeviceSettingsDataValues.Add( _DIO2Pin );
			_DeviceSettingsDataValues.Add( _DIO3Pin );
            _DeviceSettingsDataValues.Add(_DIO4Pin);
            _DeviceSettingsDataValues.Add(_DIO5Pin);
			_DeviceSettingsDataValues.Add( _DIO1Status );
			_DeviceSettingsDataValues.Add( _DIO2Status );
			_DeviceSettingsDataValues.Add( _DIO3Status );
            _DeviceSettingsDataValues.Add(_DIO4Status);
            _DeviceSettingsDataValues.Add(_DIO5Status);
            _DeviceSettingsDataValues.Add( _DIO1CableColor );
            _DeviceSettingsDataValues.Add( _DIO2CableColor );
            _DeviceSettingsDataValues.Add( _DIO3CableColor );
            _DeviceSettingsDataValues.Add(_DIO4CableColor);
            _DeviceSettingsDataValues.Add(_DIO5CableColor);

			// Each optional block only changes the positions of later entries. Turning off
			// `SupportsMinHoldReadyTime` removes two entries, so every later value moves two
			// places earlier.
			if (_FeatureFlags.SupportsMinHoldReadyTime)
			{
                _DeviceSettingsDataValues.Add(_MinimumHoldReadyTimeEnabled); 
			    _DeviceSettingsDataValues.Add( _MinimumHoldReadyTime ); 
			}
			// The four unconditional image export values come next, then the FTP block. When
			// `SupportsFeatureFTP` is set, that block adds 15 entries: 9 image export options and
			// 6 server values.
			_DeviceSettingsDataValues.Add( _ImageExportImageFilter ); 
			_DeviceSettingsDataValues.Add( _ImageExportImageType ); 
			_DeviceSettingsDataValues.Add( _ImageExportFrameTransmitControl ); 
			_DeviceSettingsDataValues.Add( _ImageExportPortNumber );
			if (_FeatureFlags.SupportsFeatureFTP)
			{
				_DeviceSettingsDataValues.Add( _ImageExportChannelType );
				// In this list the slot number option precedes the device name and frame number
				// options, which differs from the order in which they were fetched.
				_DeviceSettingsDataValues.Add( _ImageExportFTPFileNameUseSlotNumber );
				_DeviceSettingsDataValues.Add( _ImageExportFTPFileNameUseDeviceName );
                _DeviceSettingsDataValues.Add(_ImageExportFTPFileNameUseFrameNumber);
				_DeviceSettingsDataValues.Add( _ImageExportFTPFileNameUseInspectionName );
				_DeviceSettingsDataValues.Add( _ImageExportFTPFileNameUsePassFail );
				_DeviceSettingsDataValues.Add( _ImageExportFTPFileNameUseGUICustomString );
				_DeviceSettingsDataValues.Add( _ImageExportFTPFileNameGUICustomString );
				_DeviceSettingsDataValues.Add( _ImageExportFTPFileNameUseIECustomString );
				_DeviceSettingsDataValues.Add( _FTPServerIPAddress );
				_DeviceSettingsDataValues.Add( _FTPServerPortNumber );
				_DeviceSettingsDataValues.Add( _FTPServerUserName );
				_DeviceSettingsDataValues.Add( _FTPServerPassword );
				_DeviceSettingsDataValues.Add( _FTPServerPassiveMode );				
				_DeviceSettingsDataValues.Add( _FTPServerConnectionMode );
			}
			// The folder name follows the FTP block under its own flag, so it can be present even
			// when the FTP block is absent.
			if (_FeatureFlags.SupportsFeatureFTPFolder)
			{
				_DeviceSettingsDataValues.Add( _FTPFolderName );
			}
			
			// The industrial protocol settings appear as four fixed entries, plus the Modbus unit
			// ID 0 enable and the flex map bytes when their flags are set.
			_DeviceSettingsDataValues.Add( _IndustrialProtocolsMode );
			_DeviceSettingsDataValues.Add( _IndustrialProtocolsWordFormat );
			_DeviceSettingsDataValues.Add( _IndustrialProtocolsStringPacking );
			_DeviceSettingsDataValues.Add( _IndustrialProtocolsStringLengths );
			if (_FeatureFlags.SupportsFeatureModbusUnitID0)
			{
				_DeviceSettingsDataValues.Add( _IndustrialProtocolsModbusUID0Enable );
			}
            if (_FeatureFlags.SupportsFeatureIndustrialEthernetMaps)
            {
                _DeviceSettingsDataValues.Add(_IndustrialEthernetMapDataValue);
            }

            // The data export block adds its four channel values, then four frame and string
            // format values that are looked up directly here and kept in no field, then the map
            // bytes: nine entries in all.
            if (_FeatureFlags.SupportsFeatureDataExport)
            {
                _DeviceSettingsDataValues.Add(_DataExportChannel);
                _DeviceSettingsDataValues.Add(_DataExportFilter);
                _DeviceSettingsDataValues.Add(_DataExportPortNumber);
                _DeviceSettingsDataValues.Add(_DataExportFrameTransmitControl);
                _DeviceSettingsDataValues.Add(Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.FrameFormat.Delimiter"));
                _DeviceSettingsDataValues.Add(Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.FrameFormat.StartString"));
                _DeviceSettingsDataValues.Add(Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.FrameFormat.EndString"));
                _DeviceSettingsDataValues.Add(Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.StringFormat.Alignment"));
                _DeviceSettingsDataValues.Add(_DataExportMapDataValue);
            }
            // The input string block adds five entries of its own, then the missing-value format
            // entries, which are looked up under `DataExport` paths.
            if (_FeatureFlags.SupportsFeatureInputString)
            {
                _DeviceSettingsDataValues.Add(_InputStringFilter);
                _DeviceSettingsDataValues.Add(_InputStringPortNumber);
                _DeviceSettingsDataValues.Add(_InputStringHeader);
                _DeviceSettingsDataValues.Add(_InputStringFooter);
                _DeviceSettingsDataValues.Add(_InputStringActAsTriggerSource);
                // With the extended flag, missing-value handling is split into numeric and string
                // variants: four entries, a publish control and a fill string for each kind.
                // Without it, a single publish control and fill string pair is used, so the block
                // adds 2 entries instead of 4.
                if (_FeatureFlags.SupportsFeatureInputStringExt)
                {
                    _DeviceSettingsDataValues.Add(Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat_Numeric.PublishControl_Numeric"));
                    _DeviceSettingsDataValues.Add(Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat_Numeric.FillString_Numeric"));
                    _DeviceSettingsDataValues.Add(Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat_String.PublishControl_String"));
                    _DeviceSettingsDataValues.Add(Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat_String.FillString_String"));
                }
                else
                {
                    _DeviceSettingsDataValues.Add(Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat.PublishControl"));
                    _DeviceSettingsDataValues.Add(Sensor.GetDataValue("Sensor.Communications.Channels.DataExport.MissingValueFormat.FillString"));
                }
            }
            // The serial entries are appended in baud rate, data bits, parity, stop bits order.
            if (_FeatureFlags.SupportsFeatureSerialPort)
            {
                _DeviceSettingsDataValues.Add(_SerialPortBaudRate);
                _DeviceSettingsDataValues.Add(_SerialPortDataBits);
                _DeviceSettingsDataValues.Add(_SerialPortParityControl);
                _DeviceSettingsDataValues.Add(_SerialPortStopBits);
            }

			// Calibration bytes, the log capture limit and, when flagged, the bandwidth limit
			// close the list.
			_DeviceSettingsDataValues.Add( _CalibrationSettingsDataValue );

			_DeviceSettingsDataValues.Add( _InspectionLogsCaptureLimit );
            if (_FeatureFlags.SupportsVMBandwidthLimit)
            {
                _DeviceSettingsDataValues.Add(_VMBandwidthLimit);
            }
            

            // The values fetched from here on are kept only in fields and are never added to the
            // device settings list: clear system error, uptime, Ethernet update, configuration
            // reset, and FTP server update under the FTP flag.
            this._ClearSystemErrorCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.Status.Clear");
            this._UptimeValue = (TimeStampValue)this.Sensor.GetDataValue("Sensor.Info.History.UpTime");

            this._UpdateEthernetSettingsCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Communications.Ethernet.UpdateSettings");
            this._ConfigurationResetCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.System.Configuration.Reset");
            if (_FeatureFlags.SupportsFeatureFTP)
            {
                this._UpdateFTPServerSettingsCommandValue = (CommandValue)this.Sensor.GetDataValue("Sensor.Communications.FTP.UpdateServerSettings");
            }

            // `as` yields null when the active descriptor is not a `SensorDescriptor`, and then no
            // bindings are made.
            var desc = this.ActiveDescriptor as SensorDescriptor;
            if (desc != null)
            {
                // Each `Bind<string>` call pairs a string value with a setter for the matching
                // descriptor property. Name, model, serial number and firmware version are copied
                // as they are.
                this.Bind<string>(this._NameValue, value => { desc.Name = value; });
                this.Bind<string>(this._ModelNumberValue, value => desc.DeviceType = value);
                this.Bind<string>(this._SerialNumberValue, value => desc.SerialNumber = value);
                this.Bind<string>(this._FirmwareVersionValue, value => desc.SoftwareVersion = value);
                // The MAC address, subnet mask and gateway are converted from their string form
                // through `MACAddress.FromString` and `IPv4Address.Parse` before they are stored
                // in the descriptor.
                this.Bind<string>(this._MACAddressValue, value => { desc.MACAddress = MACAddress.FromString(value); });
                this.Bind<string>(this._SubnetMaskValue, value => desc.SubNetMask = IPv4Address.Parse(value));
                this.Bind<string>(this._GatewayValue, value => desc.GatewayAddress = IPv4Address.Parse(value));
            }
        }
    }
}
