/*
 * Implements the sensor-control side of the session service. It rebuilds a captured inspection
 * from a saved inspection log file, checks image export headers against the sensor's field of
 * view, and sends device commands such as reboot, configuration reset, error clearing, map resets
 * and calibration steps. Change sets from the change-set capture service are parsed and raised
 * again as events. Inspection definitions and inputs are filtered by a last-change-set index that
 * GetNextPendingCapturedInspection also advances. Calibration settings are serialized to bytes,
 * compared with the current ones and pushed to the server only when they differ.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;

namespace BelveTor.Services
{
    public partial class VESessionService : SessionService, ISensorController, IInspectionNotifier
    {
        /// <summary>
        /// Rebuilds a captured inspection from a log file in four steps: read the table-of-contents
        /// data set, take the NEXTGEN_INSPECTION_DATA payload, split it into a StandardExportHeader
        /// and the remaining image header bytes, then parse. Both the data set and the returned
        /// inspection are shared fields, so each call overwrites the result of the previous one.
        /// </summary>
        CapturedInspection GetCapturedInspectionFromInspLogFIle(FileInfo logFileName)
        {
            // FileShare.ReadWrite lets the file open even while another handle is still writing to
            // it.
            using (FileStream fs = new FileStream(logFileName.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    // Stored in _dataSet rather than a local, so the whole data set read from the
                    // file stays on the service after this call returns.
                    _dataSet = TOCDataSet.Read(br);

                    byte[] capturedImageBytes = _dataSet[PayloadType.NEXTGEN_INSPECTION_DATA];

                    // The shared inspection is reset before it is refilled, so nothing from an
                    // earlier capture survives into this one.
                    _capturedInspection.Reset();

                    using (MemoryStream ms = new MemoryStream(capturedImageBytes))
                    {
                        using (BinaryReader sph_br = new BinaryReader(ms))
                        {
                            StandardExportHeader sphPayload = new StandardExportHeader();
                            // The header parser is offered every remaining byte of the payload and
                            // leaves the stream positioned just after the header it consumed.
                            sphPayload.FromStream(sph_br, (int)(sph_br.BaseStream.Length - sph_br.BaseStream.Position));

                            // Whatever the header did not consume is the image header. For
                            // example, a 1000-byte payload whose header uses 200 bytes leaves 800
                            // bytes here.
                            int imageHeaderLength = (int)(sph_br.BaseStream.Length - sph_br.BaseStream.Position);

                            byte[] imageHeader = new byte[imageHeaderLength];
                            sph_br.Read(imageHeader, 0, imageHeaderLength);

                            _capturedInspection.StandardExportHeader.CopyFrom(sphPayload);
                            // The remaining bytes are placed in the receive buffer, and
                            // BytesReceived is set to their count before Parse runs.
                            _capturedInspection.RXBuffer.Prepare(imageHeader.Length);
                            Array.Copy(imageHeader, _capturedInspection.RXBuffer.Buffer, imageHeader.Length);
                            _capturedInspection.RXBuffer.BytesReceived = imageHeader.Length;
                            _capturedInspection.Parse();
                            // Image buffers are refreshed for the object ID held in
                            // CAPTURED_IMAGE_OBJECT_ID, converted to an int.
                            _capturedInspection.UpdateCapturedImageBuffers(Convert.ToInt32(CAPTURED_IMAGE_OBJECT_ID));
                            return _capturedInspection;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the fixed 128-byte export header that starts at BufferOffset and accepts it only
        /// when its width and height equal the connected sensor's maximum field of view. Array.Copy
        /// throws if fewer than 128 bytes follow the offset.
        /// </summary>
        bool ValidateImageExportHeader(byte[] ImageBuf, uint BufferOffset)
        {
            if (Sensor == null) throw new Exception("Attempt to validatate a image export header when not fully connected");
            byte[] exportHeader = new byte[128];
            for (int i = 0; i < 128; i++) exportHeader[i] = 0;
            Array.Copy(ImageBuf, BufferOffset, exportHeader, 0, 128);
            using (MemoryStream ms = new MemoryStream(exportHeader))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    // The fields are read in the header's layout order. Only width and height
                    // decide the result; the other fields are read just to advance the position.
                    char[] headerId = br.ReadChars(16);
                    uint imageFormat = br.ReadUInt32();
                    uint serialNumber = br.ReadUInt32();
                    uint timestamp = br.ReadUInt32();
                    ushort width = br.ReadUInt16();
                    ushort height = br.ReadUInt16();
                    ushort roiX = br.ReadUInt16();
                    ushort roiY = br.ReadUInt16();
                    ushort roiWidth = br.ReadUInt16();
                    ushort roiHeight = br.ReadUInt16();
                    ushort frameCounter = br.ReadUInt16();
                    ushort exposureTime = br.ReadUInt16();

                    // The sizes must match exactly. On a 1280x960 sensor, a 1280x960 header
                    // returns true, and a 640x480 region-of-interest header still returns false.
                    if (width != Sensor.FOVMaximumWidth || height != Sensor.FOVMaximumHeight) return false;
                    if (width > Sensor.FOVMaximumWidth || height > Sensor.FOVMaximumHeight) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts an asynchronous reboot command and runs completionAction once, when the server
        /// reports that the request has finished. If the command is not bound or a request is
        /// already pending, the method returns without error and the callback is never invoked.
        /// </summary>
        public void RebootSensor(System.Action completionAction)
        {
            if (Sensor == null) throw new Exception("Attempt to reboot when not up and running");
            if (completionAction == null) throw new ArgumentNullException("completionAction");
            if (_RebootSensorCommandValue == null) return;
            // Because a pending request causes a return here, the completion handler cannot be
            // subscribed twice for overlapping calls.
            if (_RebootSensorCommandValue.IsRequestPending) return;

            _RebootSensorCompletionAction = completionAction;
            // The handler is attached only for this request and detaches itself when it runs.
            _RebootSensorCommandValue.ClientRequestCompleted += _OnRebootSensorCommandClientRequestCompleted;
            _RebootSensorCommandValue.ExecuteCommandOnServer();
        }

        /// <summary>
        /// Detaches itself first so later requests on the same command do not trigger it again. It
        /// then runs the stored callback and clears it, so each reboot request gets exactly one
        /// callback.
        /// </summary>
        private void _OnRebootSensorCommandClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
        {
            if (_RebootSensorCommandValue != null)
                _RebootSensorCommandValue.ClientRequestCompleted -= _OnRebootSensorCommandClientRequestCompleted;

            if (_RebootSensorCompletionAction != null)
            {
                _RebootSensorCompletionAction();
                _RebootSensorCompletionAction = null;
            }
        }

        /// <summary>
        /// Sends the clear-error command without a callback. The request is skipped silently when
        /// the command is unbound or a request is already pending.
        /// </summary>
        public void ClearSystemError()
        {
            if (_ClearSystemErrorCommandValue != null && !_ClearSystemErrorCommandValue.IsRequestPending)
                _ClearSystemErrorCommandValue.ExecuteCommandOnServer();
        }

        /// <summary>
        /// Follows the same one-shot pattern as RebootSensor: stores the callback, attaches a
        /// self-removing handler and executes the command. The call returns silently, with no
        /// callback, when the command is missing or busy.
        /// </summary>
        public void ConfigurationReset(System.Action completionAction)
        {
            if (Sensor == null) throw new Exception("Attempt to reboot when not up and running");
            if (completionAction == null) throw new ArgumentNullException("completionAction");
            if (_ConfigurationResetCommandValue == null) return;
            if (_ConfigurationResetCommandValue.IsRequestPending) return;

            _ConfigurationResetCompletionAction = completionAction;
            _ConfigurationResetCommandValue.ClientRequestCompleted += _OnConfigurationResetCommandClientRequestCompleted;
            _ConfigurationResetCommandValue.ExecuteCommandOnServer();
        }

        /// <summary>
        /// Unsubscribes itself, then invokes and clears the stored configuration-reset callback.
        /// </summary>
        private void _OnConfigurationResetCommandClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
        {
            if (_ConfigurationResetCommandValue != null)
                _ConfigurationResetCommandValue.ClientRequestCompleted -= _OnConfigurationResetCommandClientRequestCompleted;

            if (_ConfigurationResetCompletionAction != null)
            {
                _ConfigurationResetCompletionAction();
                _ConfigurationResetCompletionAction = null;
            }
        }

        /// <summary>
        /// Device settings change sets are parsed and forwarded every time. Unlike definitions and
        /// inputs, they are not filtered by change-set index.
        /// </summary>
        private void OnNewDeviceSettingsReceived(object sender, ChangeSetCaptureServiceEventArgs args)
        {
            args.CapturedChangeSet.Parse();
            FireEvent_NewDeviceSettingsReceived(args.CapturedChangeSet);
        }

        /// <summary>
        /// Forwards a definition change set only when its index is strictly greater than the last
        /// one seen. With a last index of 5, an incoming 5 is dropped and a 6 is forwarded, after
        /// which both copies of the index become 6.
        /// </summary>
        private void OnNewInspectionDefinitionReceived(object sender, ChangeSetCaptureServiceEventArgs args)
        {
            args.CapturedChangeSet.Parse();

            if ((args.CapturedChangeSet.SynchHeader.ChangeSetIndex > _LastChangeSetIndex))
            {
                _LastChangeSetIndex = args.CapturedChangeSet.SynchHeader.ChangeSetIndex;
                // The capture service keeps its own copy of the index, so both must be advanced
                // together.
                _InspectionCaptureService.LastChangeSetIndex = _LastChangeSetIndex;
                FireEvent_NewInspectionDefinitionReceived(args.CapturedChangeSet);
            }
        }

        /// <summary>
        /// Shares _LastChangeSetIndex with the definition handler. If a definition with index 7 has
        /// already been accepted, inputs carrying index 7 are dropped.
        /// </summary>
        private void OnNewInspectionInputsReceived(object sender, ChangeSetCaptureServiceEventArgs args)
        {
            args.CapturedChangeSet.Parse();

            if ((args.CapturedChangeSet.SynchHeader.ChangeSetIndex > _LastChangeSetIndex))
            {
                _LastChangeSetIndex = args.CapturedChangeSet.SynchHeader.ChangeSetIndex;
                _InspectionCaptureService.LastChangeSetIndex = _LastChangeSetIndex;
                FireEvent_NewInspectionInputsReceived(args.CapturedChangeSet);
            }
        }

        /// <summary>
        /// Hands the already-processed inspection back to the capture service and receives the next
        /// pending one, which may be null. inputsChanged is passed through by reference for the
        /// capture service to set.
        /// </summary>
        public CapturedInspection GetNextPendingCapturedInspection(CapturedInspection processedCapturedInspection, ref bool inputsChanged)
        {
            CapturedInspection capturedInspection = _InspectionCaptureService.GetNextPendingInspectionBuffer(processedCapturedInspection, ref inputsChanged);

            #region 1.0.10.26
            // A newer captured inspection raises the shared index. Any change set arriving later
            // with an index at or below it is then ignored by the handlers above.
            if (capturedInspection != null && capturedInspection.ChangeSetIndex > _LastChangeSetIndex)
            {
                _LastChangeSetIndex = capturedInspection.ChangeSetIndex;
                _InspectionCaptureService.LastChangeSetIndex = _LastChangeSetIndex;
            }
            #endregion

            return capturedInspection;
        }

        public FeatureFlags FeatureFlags { get { return _FeatureFlags; } }

        /// <summary>
        /// Throws when the sensor is not connected or the command is not yet bound. If a request is
        /// already pending, it does nothing.
        /// </summary>
        public void ResetIndustrialEthernetMap()
        {
            if (Sensor == null) throw new Exception("Attempt to ResetIndustrialEthernetMap when not up and running");
            if (_IndustrialEthernetResetMapCommandValue == null) throw new Exception("Attempt to ResetIndustrialEthernetMap before command binding completed");

            if (_IndustrialEthernetResetMapCommandValue != null && !_IndustrialEthernetResetMapCommandValue.IsRequestPending)
            {
                // The map data value's truePending flag is cleared before the reset command runs.
                _IndustrialEthernetMapDataValue.truePending = false;
                _IndustrialEthernetResetMapCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Same guards as ResetIndustrialEthernetMap: throws when disconnected or unbound, and
        /// skips silently while a request is pending.
        /// </summary>
        public void ResetDataExportMap()
        {
            if (Sensor == null) throw new Exception("Attempt to ResetDataExportMap when not up and running");
            if (_DataExportResetMapCommandValue == null) throw new Exception("Attempt to ResetDataExportMap before command binding completed");

            if (_DataExportResetMapCommandValue != null && !_DataExportResetMapCommandValue.IsRequestPending)
                _DataExportResetMapCommandValue.ExecuteCommandOnServer();
        }

        public void ResetUserProfileFeatures()
        {
            if (Sensor == null) throw new Exception("Attempt to ResetUserProfileFeatures when not up and running");
            if (_UserProfileResetFeaturesMapCommandValue == null) throw new Exception("Attempt to ResetUserProfileFeatures before command binding completed");

            // The user profile's pending value is cleared and IsResetRequested is set before the
            // command is sent.
            if (!_UserProfileResetFeaturesMapCommandValue.IsRequestPending)
            {
                _UserProfile.ClearValuePending();
                _UserProfile.IsResetRequested = true;
                _UserProfileResetFeaturesMapCommandValue.ExecuteCommandOnServer();
            }
        }

        /// <summary>
        /// Write-only setter that can also lower the index. Unlike the change-set handlers, it does
        /// not update _InspectionCaptureService.LastChangeSetIndex.
        /// </summary>
        public uint LastChangeSetIndex { set { if (value != _LastChangeSetIndex) _LastChangeSetIndex = value; } }
        public string DeviceTypeID { get { return _DeviceTypeID; } }

        /// <summary>
        /// Reports false when no sensor is connected. Otherwise it reads the flag from the sensor's
        /// descriptor.
        /// </summary>
        public bool IsEmulator
        {
            get
            {
                bool isEmulator = false;
                if (Sensor != null) isEmulator = Sensor.Descriptor.IsEmulator;
                return isEmulator;
            }
        }

        /// <summary>
        /// Returns null until the family ID value is bound. After that it looks up the family from
        /// the value's ActualValue.
        /// </summary>
        public SensorFamily Family { get { var s = FamilyIDValue; if (s == null) return null; return ProductFamily.LookupByFamily(s.ActualValue); } }

        #region ISensorController -- based on InspectionCore object
        /// <summary>
        /// Both field-of-view sizes report 0 while no sensor is connected.
        /// </summary>
        public int FOVMaximumWidth { get { if (Sensor != null) return Sensor.FOVMaximumWidth; return 0; } }
        public int FOVMaximumHeight { get { if (Sensor != null) return Sensor.FOVMaximumHeight; return 0; } }
        public Integer32Value BitsPerPixelValue { get { return _BitsPerPixelValue; } }
        public BooleanValue SupportsColorValue { get { return _SupportsColorValue; } }
        public ObservableCollection<ChannelStatus> ChannelStatusList { get { return _ChannelStatusList; } }
        /// <summary>
        /// Write-only switch that turns data reception in the change-set capture service on or off.
        /// </summary>
        public bool ReceiveChangeSets { set { _ChangeSetCaptureService.ReceiveData = value; } }
        public ImageLoader ImageLoader { get { return _ImageLoader; } }
        #endregion

        public List<DataValue> DeviceSettingsDataValues { get { return _DeviceSettingsDataValues; } }
        /// <summary>
        /// The setter ignores null and sends nothing when the new settings serialize to the same
        /// bytes as the current ones. The getter returns the live instance, so editing it in place
        /// and assigning it back counts as no change; use PushCalibrationSettingsToServer after
        /// in-place edits.
        /// </summary>
        public TransformSettings CalibrationSettings
        {
            get { return _CalibrationSettings; }
            set
            {
                if (value == null) return;

                // Each object is written into a buffer of its own required size, so the byte
                // images can be compared directly.
                int curBytes = _CalibrationSettings.RequiredStreamSizeBytes;
                int newBytes = value.RequiredStreamSizeBytes;

                byte[] curArr = new byte[curBytes];
                byte[] newArr = new byte[newBytes];
                MemoryStream curArrMs = new MemoryStream(curArr);
                MemoryStream newArrMs = new MemoryStream(newArr);
                BinaryWriter curBw = new BinaryWriter(curArrMs);
                BinaryWriter newBw = new BinaryWriter(newArrMs);
                BinaryReader newBr = new BinaryReader(newArrMs);

                bool changed = false;
                _CalibrationSettings.ToStream(curBw, curBytes);
                value.ToStream(newBw, newBytes);
                // A size difference alone counts as a change. With equal sizes, the first
                // differing byte decides: two 64-byte images that differ only at index 10 count as
                // changed.
                if (curBytes == newBytes)
                {
                    for (int i = 0; i < curBytes; ++i)
                    {
                        if (curArr[i] != newArr[i])
                        {
                            changed = true;
                            break;
                        }
                    }
                }
                else changed = true;

                if (changed)
                {
                    // The writer left the shared stream at its end, so it is rewound before the
                    // reader loads the new bytes.
                    newBr.BaseStream.Position = 0;
                    // The existing instance is overwritten with the new content rather than
                    // replaced, so holders of the old reference see the update.
                    _CalibrationSettings.FromStream(newBr, newBytes);
                    // The completion flag is cleared and announced before the push, so bindings
                    // show the send as outstanding.
                    _IsCalibrationSendRequestCompleted = false;
                    FirePropertyChanged("IsCalibrationSendRequestCompleted");
                    _CalibrationSettingsDataValue.PendingValue = new List<byte>(newArr);
                    _CalibrationSettingsDataValue.PushValueToServer();
                }
            }
        }

        /// <summary>
        /// Changes the precision in place on the live settings object and then pushes
        /// unconditionally, since the setter's comparison would see no difference.
        /// </summary>
        public void SetPrecisionDecimalDigits(UInt16 deciDigits)
        {
            _CalibrationSettings.PrecisionDecimalDigits = deciDigits;
            PushCalibrationSettingsToServer();
        }

        /// <summary>
        /// Serializes the current calibration settings and sends them without comparing them to
        /// anything.
        /// </summary>
        public void PushCalibrationSettingsToServer()
        {
            int curBytes = _CalibrationSettings.RequiredStreamSizeBytes;
            byte[] curArr = new byte[curBytes];
            MemoryStream curArrMs = new MemoryStream(curArr);
            BinaryWriter curBw = new BinaryWriter(curArrMs);
            _CalibrationSettings.ToStream(curBw, curBytes);

            _IsCalibrationSendRequestCompleted = false;
            FirePropertyChanged("IsCalibrationSendRequestCompleted");
            _CalibrationSettingsDataValue.PendingValue = new List<byte>(curArr);
            _CalibrationSettingsDataValue.PushValueToServer();
        }

        /// <summary>
        /// Logs and returns when the command is not bound. A missing argument throws, and an
        /// argument of another value type fails the cast. All three arguments are set before the
        /// command executes in the BACKGROUND_PREVIEW frame-lock mode.
        /// </summary>
        public void SetEditCalibrationCommand(TransformModeType TransformMode, ImagePointsModeType ImagePointsMode, uint PointListSlotID)
        {
            if (_EditCalibrationCommandValue == null)
            {
                Log.ErrorFormat("Trying to set method _EditCalibrationCommandValue initializing it");
                return;
            }

            Uint32Value p1 = (Uint32Value)_EditCalibrationCommandValue.GetParam("Sensor.Calibration.EditCalibration.Arguments.TransformMode");
            if (p1 == null) throw new Exception("Attempt to access method argument failed");
            p1.PendingValue = (uint)TransformMode;

            Uint32Value p2 = (Uint32Value)_EditCalibrationCommandValue.GetParam("Sensor.Calibration.EditCalibration.Arguments.ImagePointsMode");
            if (p2 == null) throw new Exception("Attempt to access method argument failed");
            p2.PendingValue = (uint)ImagePointsMode;

            Uint32Value p3 = (Uint32Value)_EditCalibrationCommandValue.GetParam("Sensor.Calibration.EditCalibration.Arguments.PointListSlotID");
            if (p3 == null) throw new Exception("Attempt to access method argument failed");
            p3.PendingValue = PointListSlotID;

            _EditCalibrationCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
        }

        /// <summary>
        /// Like the other calibration commands, this logs and does nothing when unbound.
        /// </summary>
        public void SetAbortCalibrationCommand()
        {
            if (_AbortCalibrationCommandValue == null)
            {
                Log.ErrorFormat("Trying to set method _AbortCalibrationCommandValue before initializing it");
                return;
            }
            _AbortCalibrationCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
        }

        public void SetPreviewCalibrationCommand()
        {
            if (_PreviewCalibrationCommandValue == null)
            {
                Log.ErrorFormat("Trying to set method _PreviewCalibrationCommandValue initializing it");
                return;
            }
            _PreviewCalibrationCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
        }

        /// <summary>
        /// Applying changes means pushing the user input bytes. When that push completes, the
        /// calibrate command is sent, not the apply command.
        /// </summary>
        public void ApplyCalibrationChanges(List<byte> bytes)
        {
            PushCalibrationUserInputDataValueToServer(bytes);
        }

        public void PushCalibrationUserInputDataValueToServer(List<byte> bytes)
        {
            // The byte list is assigned to the data value as given, not copied.
            _CalibrationUserInputDataValue.PendingValue = bytes;
            _CalibrationUserInputDataValue.PushValueToServer();
            // The handler is added after the push starts and stays attached until the first
            // completion the data value reports.
            _CalibrationUserInputDataValue.ClientRequestCompleted += _CalibrationUserInputDataValue_ClientRequestCompleted;
        }

        /// <summary>
        /// Detaches itself so that only one calibrate command follows each push, then sends the
        /// calibrate command.
        /// </summary>
        private void _CalibrationUserInputDataValue_ClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
        {
            _CalibrationUserInputDataValue.ClientRequestCompleted -= _CalibrationUserInputDataValue_ClientRequestCompleted;
            SetCalibrateCommand();
        }

        /// <summary>
        /// Sends the apply command on its own; it is not part of the ApplyCalibrationChanges chain.
        /// </summary>
        public void SetApplyCalibrationCommand()
        {
            if (_ApplyCalibrationCommandValue == null)
            {
                Log.ErrorFormat("Trying to set method _ApplyCalibrationCommandValue before initializing it");
                return;
            }
            _ApplyCalibrationCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
        }

        public void SetCalibrateCommand()
        {
            if (_CalibrateCommandValue == null)
            {
                Log.ErrorFormat("Trying to set method _CalibrateCommandValue before initializing it");
                return;
            }
            _CalibrateCommandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
        }

        /// <summary>
        /// A new list is built on each read, so callers can modify it without affecting later
        /// results.
        /// </summary>
        public List<TransformModeType> AvailableCalibrationModes
        {
            get
            {
                List<TransformModeType> modes = new List<TransformModeType>();
                modes.Add(TransformModeType.DISABLED);
                modes.Add(TransformModeType.SCALED_UNITS);
                // DISABLED and SCALED_UNITS are always offered; FOURPOINTS only when the device reports the
                // feature.
                if (_FeatureFlags.SupportsFeatureCalibration) modes.Add(TransformModeType.FOURPOINTS);
                return modes;
            }
        }

        public List<UnitsType> AvailableCalibrationUnits { get { return _AvailableCalibrationUnits; } }
        public ByteArrayValue RWCCalibrations { get { return _RWCCalibrationsDataValue; } }
        public ByteArrayValue CalibrationUserInput { get { return _CalibrationUserInputDataValue; } }

        public StringValue InspectionNameValue { get { return _InspectionNameValue; } }
        public Integer32Value InspectionNumberValue { get { return _InspectionNumberValue; } }
        public InspectionInfoListValue InspectionDirectory { get { return _InspectionDirectoryValue; } }
        public Integer32Value InspectionLogsTotalCapturedValue { get { return _InspectionLogsTotalCapturedValue; } }
        public EnumerationValue InspectionLogsQueueModeValue { get { return _InspectionLogsQueueModeValue; } }
        public EnumerationValue InspectionLogsCollectionFilterValue { get { return _InspectionLogsCollectionFilterValue; } }
        public Uint16Value InspectionLogsCollectSlotNumberValue { get { return _InspectionLogsCollectSlotNumberValue; } }
        public EnumerationValue InspectionLogsCaptureLimit { get { return _InspectionLogsCaptureLimit; } }

        public ObservableCollection<ToolBoxEntry> ToolBox { get { return _ToolBox; } }
        /// <summary>
        /// The change notification fires only when the value actually changes.
        /// </summary>
        public bool IsMaxToolsReached
        {
            get
            {
                return _IsMaxToolsReached;
            }

            set
            {
                if (_IsMaxToolsReached != value)
                {
                    _IsMaxToolsReached = value;
                    FirePropertyChanged("IsMaxToolsReached");
                }
            }
        }

        public EnumListValue AvailableToolListValue
        {
            get
            {
                return _AvailableToolListValue;
            }
        }

        /// <summary>
        /// These identity and version getters return the bound data-value objects held in their
        /// fields.
        /// </summary>
        public StringValue SeriesIDValue { get { return _SeriesIDValue; } }
        public StringValue FamilyIDValue { get { return _FamilyIDValue; } }
        public StringValue SerialNumberValue { get { return _SerialNumberValue; } }
        public Uint32Value PlatformNumericIdValue { get { return _PlatformNumericIdValue; } }
        public Uint32Value PlatformVersionValue { get { return _PlatformVersionValue; } }
        public ByteArrayValue CompatiblePlatformsValue { get { return _CompatiblePlatformsValue; } }
        public CompatiblePlatformAndVersionInfo CompatiblePlatformInfo { get { return _CompatiblePlatformInfo; } }
        public Uint32Value GlobalCRCValue { get { return _globalCRCValue; } }
        /// <summary>
        /// These capability checks read the device's feature flags directly.
        /// </summary>
        public bool SupportsGlobalCRC { get { return _FeatureFlags.SupportsGlobalCRC; } }
        public bool SupportsInputString { get { return _FeatureFlags.SupportsFeatureInputString; } }
        public bool SupportsMinHoldReadyTime { get { return _FeatureFlags.SupportsMinHoldReadyTime; } }

        /// <summary>
        /// Boot count, hour count, startup inspection and release data are returned as their bound
        /// value objects.
        /// </summary>
        public Integer32Value BootCountValue { get { return _BootCountValue; } }
        public Integer32Value HourCountValue { get { return _HourCountValue; } }
        public Integer32Value StartupInspectionNumber { get { return _StartupInspectionNumberValue; } }
        public StringValue NameValue { get { return _NameValue; } }
        public StringValue FirmwareVersionValue { get { return _FirmwareVersionValue; } }
        public StringValue BuildNumberValue { get { return _BuildNumberValue; } }
        public StringValue ReleaseTypeValue { get { return _ReleaseTypeValue; } }
        public StringValue ReleaseLabelValue { get { return _ReleaseLabelValue; } }

        /// <summary>
        /// Network address, netmask, gateway and link-speed settings are exposed as bound value
        /// objects.
        /// </summary>
        public StringValue IPAddressValue { get { return _IPAddressValue; } }
        public StringValue MACAddressValue { get { return _MACAddressValue; } }
        public StringValue SubnetMaskValue { get { return _SubnetMaskValue; } }
        public StringValue GatewayValue { get { return _GatewayValue; } }
        public EnumerationValue MaxNegotiationSpeedValue { get { return _MaxNegotiationSpeedValue; } }
        public EnumListValue AllowedMaxNegotiationSpeedListValue { get { return _AllowedMaxNegotiationSpeedListValue; } }

        public EnumerationValue CurrentNegotiationSpeedValue { get { return _CurrentNegotiationSpeedValue; } }

        public Integer32Value VMBandwidthLimit { get { return _VMBandwidthLimit; } }
        /// <summary>
        /// This reports whether the device supports the limit returned by VMBandwidthLimit.
        /// </summary>
        public bool SupportsVMBandwidthLimit { get { return _FeatureFlags.SupportsVMBandwidthLimit; } }

        /// <summary>
        /// FTP connection settings are exposed as bound value objects. The folder name is a byte
        /// array rather than a string.
        /// </summary>
        public StringValue FTPServerIPAddress { get { return _FTPServerIPAddress; } }
        public Integer32Value FTPServerPortNumber { get { return _FTPServerPortNumber; } }
        public StringValue FTPServerUserName { get { return _FTPServerUserName; } }
        public ByteArrayValue FTPFolderName { get { return _FTPFolderName; } }
        public StringValue FTPServerPassword { get { return _FTPServerPassword; } }
        public BooleanValue FTPServerPassiveMode { get { return _FTPServerPassiveMode; } }
        public EnumerationValue FTPServerConnectionMode { get { return _FTPServerConnectionMode; } }

        public BooleanValue EnableDebugInfoLogsValue { get { return _EnableDebugInfoLogsValue; } }
        public BooleanValue EnableDebugErrorLogsValue { get { return _EnableDebugErrorLogsValue; } }

        //System Error v1.0.4.74
        public StringValue ModelNumberValue { get { return _ModelNumberValue; } }
        /// <summary>
        /// SystemErrorValue exposes the error state that ClearSystemError acts on.
        /// </summary>
        public BooleanValue SystemErrorValue { get { return _SystemErrorValue; } }

        /// <summary>
        /// Each of the five digital I/O lines has matching definition, pin, status and cable-colour
        /// values in the groups below.
        /// </summary>
        public DIO_DefinitionValue DIO1Definition { get { return _DIO1Definition; } }
        public DIO_DefinitionValue DIO2Definition { get { return _DIO2Definition; } }
        public DIO_DefinitionValue DIO3Definition { get { return _DIO3Definition; } }
        public DIO_DefinitionValue DIO4Definition { get { return _DIO4Definition; } }
        public DIO_DefinitionValue DIO5Definition { get { return _DIO5Definition; } }

        public Integer16Value DIO1Pin { get { return _DIO1Pin; } }
        public Integer16Value DIO2Pin { get { return _DIO2Pin; } }
        public Integer16Value DIO3Pin { get { return _DIO3Pin; } }
        public Integer16Value DIO4Pin { get { return _DIO4Pin; } }
        public Integer16Value DIO5Pin { get { return _DIO5Pin; } }

        public EnumerationValue DIO1Status { get { return _DIO1Status; } }
        public EnumerationValue DIO2Status { get { return _DIO2Status; } }
        public EnumerationValue DIO3Status { get { return _DIO3Status; } }
        public EnumerationValue DIO4Status { get { return _DIO4Status; } }
        public EnumerationValue DIO5Status { get { return _DIO5Status; } }

        public EnumerationValue DIO1CableColor { get { return _DIO1CableColor; } }
        public EnumerationValue DIO2CableColor { get { return _DIO2CableColor; } }
        public EnumerationValue DIO3CableColor { get { return _DIO3CableColor; } }
        public EnumerationValue DIO4CableColor { get { return _DIO4CableColor; } }
        public EnumerationValue DIO5CableColor { get { return _DIO5CableColor; } }

        /// <summary>
        /// AsEnumerable hands out the underlying list without copying it, so later changes to the
        /// list show through.
        /// </summary>
        public IEnumerable<DIO_Info> DIO_InfoList { get { return _DIO_InfoList.AsEnumerable(); } }

        /// <summary>
        /// The hold-ready time value and its enable flag are separate values.
        /// SupportsMinHoldReadyTime reports whether the device offers the feature.
        /// </summary>
        public Uint32Value MinimumHoldReadyTime { get { return _MinimumHoldReadyTime; } }
        public BooleanValue MinimumHoldReadyTimeEnabled { get { return _MinimumHoldReadyTimeEnabled; } }
        /// <summary>
        /// Exposes the command and map data values used by ResetIndustrialEthernetMap.
        /// </summary>
        public CommandValue IndustrialEthernetResetMapCommandValue { get { return _IndustrialEthernetResetMapCommandValue; } }
        public ByteArrayValue IndustrialEthernetMapDataValue { get { return _IndustrialEthernetMapDataValue; } }
    }
}
