/*
 * Wires a session to a connected sensor once its layout dictionary arrives. On a usable layout it
 * resolves the user profile, builds the Sensor, starts the request handler, registers the sensor's
 * data values with it, subscribes the value handlers and issues the first pulls. After setup, the
 * handlers keep the data export map, industrial Ethernet map, user profile, calibration settings,
 * toolbox and inspection directory in step with the device's values, and relay inspection capture
 * events. The live device status handler and the directory completion handler share three stored
 * counters (change count, active CRC, active slot) that decide when the directory is pulled again.
 * The attach helpers register values with the request handler service, and AttachOnCompletedAction
 * turns a command completion into a one-shot callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows.Threading;
using System.Collections.Generic;
using System.ComponentModel;

using log4net;

using BelveTor.Model;
using BelveTor.Model.Values;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;

namespace BelveTor.Services
{
    public partial class VESessionService : SessionService, ISensorController, IInspectionNotifier
    {
        #region ServicesOverride

        /// <summary>
        /// Runs once the layout dictionary reports its outcome. On LAYOUT_AVAILABLE the order matters.
        /// The user profile comes first because it feeds the modify-inspections flag passed to the
        /// Sensor. Sensor is built before AttachFixedValueList, which throws on a null Sensor. The
        /// request handler must be running before values are attached, and the handlers are
        /// subscribed before the first pulls so their completions are seen.
        /// </summary>
        void OnLayoutDictionaryEvent(object sender, LayoutDictionaryServiceEventArgs e)
        {
           // Every event type is logged before branching, so parse failures and missing layouts
           // leave a trace too.
           Log.DebugFormat("OnLayoutDictionaryEvent: (Event==>{0})", e.EventType.ToString());
           if (e.EventType == LayoutDictionaryServiceEventType.LAYOUT_AVAILABLE)
           {
              // The layout is kept in a field because the Sensor constructor below reads it, and
              // the dictionary service is stopped once it has delivered one.
              _LayoutDictionary = e.LayoutDictionary;
              _LayoutDictionaryService.StopService(false);

              //NOTE: We need to update the user restriction settings for the device layout information will be available
              //NOTE: The IsResetRequested flag will actually signal the adding of the user data
              //NOTE: There should be an if (device.xml.UserProfiles section is present)
              //      and an if (user has enabled user profiles in appsettings.xml) - if both are true, create the 
              //      user profile, which could be either created fresh, or loaded from the device.xml
              //      if either condition is false: leave the userprofile NULL - settings will be a single set, not
              //      per user.
              var isModifyInspectionsEnabledForUser = false;
              // Profile handling runs only when the device dictionary exposes a user restriction;
              // without one, _UserProfile is left as it was and the modify flag stays false.
              if (_DeviceDictionaryService.UserRestriction != null)
              {
                 if (_FeatureFlags.SupportsFeatureUserProfiles)
                 {
                    if (ActiveDescriptor != null)
                    {
                       _UserProfile = _DeviceDictionaryService.UserRestriction;
                       _UserProfile.UpdateUserProfile(_DeviceDictionary);
                       _UserProfile.SetCurrentUser(ActiveDescriptor.LoginName); // this would be the cached user that was being used before the sensor lost connection
                       // If the descriptor holds a login and the profile resolved a different
                       // user, the descriptor takes the profile's name; for example, a stored
                       // login of "op1" with CurrentUser named "op2" leaves LoginName as "op2".
                       if ((ActiveDescriptor.LoginName != String.Empty) && (_UserProfile.CurrentUser != null) && (ActiveDescriptor.LoginName != _UserProfile.CurrentUser.Name))
                       {
                          ActiveDescriptor.LoginName = _UserProfile.CurrentUser.Name; // the sensor detects user profiles to be enabled but the logged in user is not there anymore
                       }

                       // there is a chance that the user profile data is NULL
                       if (_UserProfile.CurrentUser == null)
                       {
                          // With no current user resolved, the first user in the list becomes
                          // current and the descriptor records no login, so Users must hold at
                          // least one entry here.
                          _UserProfile.SetCurrentUser(_UserProfile.Users[0].Name);
                          ActiveDescriptor.LoginName = String.Empty;
                       }

                       // Raised on this path whether or not the name changed, so anything bound to
                       // CurrentUser re-reads it after every layout load.
                       FirePropertyChanged("CurrentUser");
                       // The flag is the negation of the restriction check: when
                       // IsEnabled("ModifyInspections") returns true, false is handed to the
                       // Sensor, and the reverse.
                       isModifyInspectionsEnabledForUser = !_DeviceDictionaryService.UserRestriction.IsEnabled("ModifyInspections");
                    }
                    else
                    {
                       // Throwing here abandons the setup before the Sensor is built, the request
                       // handler is started or any value is pulled.
                       throw new Exception("ActiveDescriptor is null.");
                    }
                 }
                 else
                 {
                    // With profiles turned off, the login and profile are cleared and CurrentUser
                    // is raised so views drop any user they showed.
                    ActiveDescriptor.LoginName = String.Empty;
                    _UserProfile = null;
                    isModifyInspectionsEnabledForUser = false;
                    FirePropertyChanged("CurrentUser");
                 }
              }

              // Convert.ToUInt16 throws OverflowException for FOV limits outside 0..65535, which
              // would stop setup before the Sensor is assigned.
              Sensor = new Sensor(
                  ActiveDescriptor,
                  _DeviceDictionary, _LayoutDictionary,
                  Convert.ToUInt16(_DeviceDictionaryService.MaxFOVWidth), Convert.ToUInt16(_DeviceDictionaryService.MaxFOVHeight),
                  isModifyInspectionsEnabledForUser, // NOTE: This will determine if the user can modify the inspection or not
                  _FeatureFlags);

              // Listeners are told about the new Sensor before any of its values are attached or
              // pulled.
              FirePropertyChanged("Sensor");

              ServiceStatusInfo = "Starting Service: Request Handler";
              _RequestHandlerService.StartService();

              // If the handler is not running after StartService, the session stops with an error
              // and returns, so no values are attached, no handlers subscribed and no pulls
              // issued.
              if (_RequestHandlerService.ServiceState != ServiceStateType.SERVICE_RUNNING)
              {
                 StopService(true, "RequestHandlerService failed to start");
                 return;
              }

              ServiceStatusInfo = "Data Values: Attaching To Fixed Values";
              // Registers every value in the sensor's fixed set with the request handler; this
              // needs both the Sensor built above and the handler started.
              AttachFixedValueList();

              ServiceStatusInfo = "Data Values: Binding Well Known Values";
              BindToWellKnownValues();

              // These completion handlers are subscribed ahead of the directory and tool list
              // pulls further down, so the first results reach them.
              _InspectionDirectoryValue.ClientRequestCompleted += OnInspectionDirectoryValueUpdated;
              _AvailableToolListValue.ClientRequestCompleted += OnAvailableToolListValueUpdated;

              // Map, profile and platform handlers are added only for features the flags enable;
              // each handler also checks its own flag again.
              if (_FeatureFlags.SupportsFeatureIndustrialEthernetMaps)
              {
                 _IndustrialEthernetMapDataValue.PropertyChanged += OnIndustrialEthernetMapValueUpdated;
              }
              
              if (_FeatureFlags.SupportsFeatureDataExport)
              {
                 _DataExportMapDataValue.PropertyChanged += OnDataExportMapDataValue_PropertyChanged;
              }

              if (_FeatureFlags.SupportsFeatureUserProfiles)
              {
                 _UserProfileValue.PropertyChanged += OnUserProfileDataValue_PropertyChanged;
              }

              if (_FeatureFlags.SupportsIncludingPlaformVersionsInSensorInfo)
              {
                 _CompatiblePlatformsValue.PropertyChanged += OnCompatiblePlatformsValue_PropertyChanged;
              }

              // Calibration settings get both a property listener, which reloads settings from
              // PendingValue, and a completion listener.
              _CalibrationSettingsDataValue.PropertyChanged += OnCalibrationSettingsValueUpdated;
              // NOTE: Should this listener be disregarded when the "Refined" calibration type values are disgregated from the DataValueSet
              _CalibrationSettingsDataValue.ClientRequestCompleted += _CalibrationSettingsDataValue_ClientRequestCompleted;
              
              ServiceStatusInfo = "Data Values: Pulling Initial Values From Sensor";

              // Pulls are only requested here; the handlers above react to the values that come
              // back.
              _InspectionNameValue.PullValueFromServer();
              _InspectionNumberValue.PullValueFromServer();
              _InspectionDirectoryValue.PullValueFromServer();
              _AvailableToolListValue.PullValueFromServer();
              
              _StartupInspectionNumberValue.PullValueFromServer();
              _InspectionLogsQueueModeValue.PullValueFromServer();
              _InspectionLogsCollectionFilterValue.PullValueFromServer();
              _InspectionLogsCollectSlotNumberValue.PullValueFromServer();
              _InspectionLogsCaptureLimit.PullValueFromServer();

              _SeriesIDValue.PullValueFromServer();
              _FamilyIDValue.PullValueFromServer();
              _ModelNumberValue.PullValueFromServer();
              _SerialNumberValue.PullValueFromServer();

              // NOTE: This feature flag can be removed if we don't anticipate having to roll back on the sensor socket side.
              if (_FeatureFlags.SupportsIncludingPlaformVersionsInSensorInfo)
              {
                 // Hidden runtime sensor items
                 _PlatformNumericIdValue.PullValueFromServer();
                 _PlatformVersionValue.PullValueFromServer();
                 _CompatiblePlatformsValue.PullValueFromServer();
              }

              // The global CRC value is pulled only when the feature is on and the value object
              // exists.
              if (FeatureFlags.SupportsGlobalCRC && (_globalCRCValue != null))
              {
                  _globalCRCValue.PullValueFromServer();
              }

              if (_FeatureFlags.SupportsMinHoldReadyTime)
              {
                 _MinimumHoldReadyTime.PullValueFromServer();
                 _MinimumHoldReadyTimeEnabled.PullValueFromServer();
              }

              if (_FeatureFlags.SupportsFeatureCalibration)
              {
                 _RWCCalibrationsDataValue.PullValueFromServer();
                 _CalibrationUserInputDataValue.PullValueFromServer();
              }

              if (FeatureFlags.SupportsFeatureInputString)
              {
                  // Each input string value is checked on its own, so a layout that lacks some of
                  // them still pulls the rest.
                  if (_InputStringFilter != null)
                  {
                      _InputStringFilter.PullValueFromServer();
                  }
                  if (_InputStringFooter != null)
                  {
                      _InputStringFooter.PullValueFromServer();
                  }
                  if (_InputStringHeader != null)
                  {
                      _InputStringHeader.PullValueFromServer();
                  }
                  if (_InputStringPortNumber != null)
                  {
                      _InputStringPortNumber.PullValueFromServer();
                  }
                  if (_InputStringActAsTriggerSource != null)
                  {
                      _InputStringActAsTriggerSource.PullValueFromServer();
                  }
              }

              _BootCountValue.PullValueFromServer();
              _HourCountValue.PullValueFromServer();
              
              _NameValue.PullValueFromServer();
              _FirmwareVersionValue.PullValueFromServer();
              _BuildNumberValue.PullValueFromServer();
              _ReleaseTypeValue.PullValueFromServer();
              _ReleaseLabelValue.PullValueFromServer();
              
              _IPAddressValue.PullValueFromServer();
              _MACAddressValue.PullValueFromServer();
              _SubnetMaskValue.PullValueFromServer();
              _GatewayValue.PullValueFromServer();
              _MaxNegotiationSpeedValue.PullValueFromServer();
              _AllowedMaxNegotiationSpeedListValue.PullValueFromServer();
              _CurrentNegotiationSpeedValue.PullValueFromServer();

              if (FeatureFlags.SupportsVMBandwidthLimit)
              {
                  _VMBandwidthLimit.PullValueFromServer();
              }

              _SystemErrorValue.PullValueFromServer();

              // FOV Max Width and Height were moved to the "runtime sensor info", since they are not configurable anyway.
              _FOVMaximumWidthValue.PullValueFromServer();
              _FOVMaximumHeightValue.PullValueFromServer();

              _BitsPerPixelValue.PullValueFromServer();
              _SupportsColorValue.PullValueFromServer();
              
              // The IO show able and configurable attributes are pulled from the device.xml file for new layout dictionaries.
              _DIO1Pin.PullValueFromServer();
              _DIO2Pin.PullValueFromServer();
              _DIO3Pin.PullValueFromServer();
              _DIO4Pin.PullValueFromServer();
              _DIO5Pin.PullValueFromServer();
              _DIO1CableColor.PullValueFromServer();
              _DIO2CableColor.PullValueFromServer();
              _DIO3CableColor.PullValueFromServer();
              _DIO4CableColor.PullValueFromServer();
              _DIO5CableColor.PullValueFromServer();

              _UptimeValue.PullValueFromServer();
              _EnableDebugInfoLogsValue.PullValueFromServer();
              _EnableDebugErrorLogsValue.PullValueFromServer();

              // A device type carried by the descriptor is used directly; otherwise it comes from
              // the model number read, through a one-shot handler.
              if (ActiveDescriptor.DeviceType.Length > 0)
              {
                 _DeviceTypeID = ActiveDescriptor.DeviceType;
              }
              else
              {
                 _ModelNumberValue.ClientRequestCompleted += OnModelNumberValueUpdated;
              }

              ServiceStatusInfo = "Starting Service: Change Set Capture";
              // Change set capture starts last, after the values are attached and the first pulls
              // issued, and receives the Sensor built above.
              _ChangeSetCaptureService.StartService(Sensor);
            }
            else if (e.EventType == LayoutDictionaryServiceEventType.LAYOUT_PARSE_FAILED)
            {
               // A layout that could not be parsed stops the session with an error.
               StopService(true, "Service Failed: Layout Dictionary Parse Failure");
            }
            else if (e.EventType == LayoutDictionaryServiceEventType.LAYOUT_UNAVAILABLE)
            {
               // A missing layout stops the session the same way, with its own message.
               StopService(true, "Service Failed: Layout Dictionary Not Available");
            }
        }

       void OnDataExportMapDataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
       {
          // Ignored when the feature is off or the session is not running, so changes raised
          // during setup or after stopping do not touch the map.
          if (!_FeatureFlags.SupportsFeatureDataExport)
          {
             return;
          }

          if (_ServiceState != ServiceStateType.SERVICE_RUNNING)
          {
             return;
          }

          if (e.PropertyName == "PendingValue")
          {
             // VALUE_UNITIALIZED and READ_FINISHED are included along with
             // WRITE_PENDING, so a fresh read from the device also reloads the map.
             if ((_DataExportMapDataValue.DataValueState == DataValueState.WRITE_PENDING)
                 || (_DataExportMapDataValue.DataValueState == DataValueState.VALUE_UNITIALIZED)
                 || (_DataExportMapDataValue.DataValueState == DataValueState.READ_FINISHED)
                )
             {
                //
                // NOTE: Send the "Pending" value to the map
                //
                byte[] pendingBytes = _DataExportMapDataValue.PendingValue.ToArray();
                // An empty pending buffer triggers a debugger break, and the handler then carries
                // on with that buffer.
                if (pendingBytes == null || pendingBytes.Length == 0)
                {
                   Debugger.Break();
                }
                // The map is loaded only when pending and actual bytes match, so a local edit that
                // has not been written yet does not reload the map from its own bytes.
                if (!pendingBytes.SequenceEqual(_DataExportMapDataValue.ActualValue.ToArray()))
                {
                   return;
                }

                // The map reads from a memory stream over the pending bytes.
                var memStream = new System.IO.MemoryStream(pendingBytes);
                _DataExportMap.FromStream(memStream);                
             }
          }

          // The map's changed flag mirrors whether the value's pending content differs from its
          // actual content.
          if (e.PropertyName == "IsPendingDiffFromActual")
          {
             _DataExportMap.IsMapChanged = _DataExportMapDataValue.IsPendingDiffFromActual;
          }
       }

       void OnUserProfileDataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
       {
          // Same guards as the map handlers: feature on and session running.
          if (!_FeatureFlags.SupportsFeatureUserProfiles)
          {
             return;
          }

          if (_ServiceState != ServiceStateType.SERVICE_RUNNING)
          {
             return;
          }

          if (_UserProfile == null)
          {
             // Reaching here with no profile throws, which can happen if the device exposed no
             // user restriction when the layout loaded.
             throw new Exception("UserProfile is null.");
          }

          //NOTE: The "IsResetRequested" flag is reused and changed in this context to know when the update user profile response gets triggered.
          // This is the method that has to detect that the user profile data that we created was written properly.
          // We use the ActualValue to verify the success.
          if ((e.PropertyName == "ActualValue") || ((e.PropertyName == "SameValue") && _UserProfile.IsResetRequested))
          {
             // The flag is cleared before the buffer is read, so a later SameValue without a new
             // request is ignored even if parsing fails.
             _UserProfile.IsResetRequested = false;
             byte[] buffer = _UserProfileValue.ActualValue.ToArray();
             if (buffer == null || buffer.Length == 0)
             {
                Debugger.Break();
             }

             using (System.IO.MemoryStream stream = new System.IO.MemoryStream(buffer))
             using (BinaryReader reader = new BinaryReader(stream))
             {
                // FromStream is given the full buffer length; only a successful parse raises
                // UserProfileLoaded and resyncs the login.
                if (_UserProfile.FromStream(reader, buffer.Length))
                {
                   FirePropertyChanged("UserProfileLoaded");

                   // Make sure that the current user from _UserProfile is in sync with user set in ActiveDescriptor.LoginName
                   if ((IsUserProfileEnabled.ActualValue == true) 
                       && (ActiveDescriptor.LoginName != String.Empty) 
                       && (String.Equals(ActiveDescriptor.LoginName, _UserProfile.CurrentUser.Name, StringComparison.OrdinalIgnoreCase) == false))
                   {
                      // The name comparison ignores case, so "Admin" against "admin" leaves the
                      // login as it is; the resync also needs user profiles enabled on the device
                      // and a nonempty login.
                      ActiveDescriptor.LoginName = _UserProfile.CurrentUser.Name;
                      FirePropertyChanged("CurrentUser");
                   }
                }
             }
          }
       }



       void OnCompatiblePlatformsValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
       {
          // A fresh info object is built and read from the value on every property change,
          // whatever property name was raised.
          _CompatiblePlatformInfo = new CompatiblePlatformAndVersionInfo();
          _CompatiblePlatformInfo.FromStream(_CompatiblePlatformsValue);
       }

       void OnLiveDeviceStatusRawDeviceStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
       {
           bool pullInspectionDirectoryValue = false;

           // While a directory pull is pending, status changes are not recorded; the completion
           // handler compares the counters again when that pull finishes.
           if (_InspectionDirectoryValue.IsRequestPending)
           {
               return;
           }

           if (e.PropertyName == "InspectionDirectoryChangeCount")
           {
               // The change count only moves forward: with 5 stored, a report of 6 stores 6 and
               // pulls, while a report of 4 is ignored.
               if (_LiveDeviceStatusService.RawDeviceStatus.InspectionDirectoryChangeCount > _InspectionDirectoryChangeCount)
               {
                   _InspectionDirectoryChangeCount = _LiveDeviceStatusService.RawDeviceStatus.InspectionDirectoryChangeCount;
                   pullInspectionDirectoryValue = true;
               }
           }
           else if (e.PropertyName == "ActiveInspectionCRC")
           {
               // Any difference in the active CRC, up or down, is stored and causes a pull.
               if (_LiveDeviceStatusService.RawDeviceStatus.ActiveInspectionCRC != _ActiveInspectionCRC)
               {
                   _ActiveInspectionCRC = _LiveDeviceStatusService.RawDeviceStatus.ActiveInspectionCRC;
                   pullInspectionDirectoryValue = true;
               }
           }
           else if (e.PropertyName == "ActiveInspectionSlotNumber")
           {
               // A different active slot number also causes a pull here.
               if (_LiveDeviceStatusService.RawDeviceStatus.ActiveInspectionSlotNumber != _ActiveInspectionSlotNumber)
               {
                   _ActiveInspectionSlotNumber = _LiveDeviceStatusService.RawDeviceStatus.ActiveInspectionSlotNumber;
                   pullInspectionDirectoryValue = true;
               }
          }

          // Pending is checked again just before pulling, so no second request is started for the
          // same directory value.
          if (pullInspectionDirectoryValue && !_InspectionDirectoryValue.IsRequestPending)
          {
             _InspectionDirectoryValue.PullValueFromServer();
          }
       }

        void OnRequestHandlerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SequenceNumber")
            {
                // Keeps change set capture working from the request handler's latest sequence
                // number.
                _ChangeSetCaptureService.ActiveSequenceNumber = _RequestHandlerService.SequenceNumber;
            }
        }

        void OnInspectionDirectoryValueUpdated(object sender, ClientRequestCompletedEventArgs e)
        {
            bool pullInspectionDirectoryValue = false;

            // After each directory read the counters are compared again, so changes that arrived
            // while the pull was pending trigger one more pull.
            if (_LiveDeviceStatusService.RawDeviceStatus.InspectionDirectoryChangeCount > _InspectionDirectoryChangeCount)
            {
                _InspectionDirectoryChangeCount = _LiveDeviceStatusService.RawDeviceStatus.InspectionDirectoryChangeCount;
                pullInspectionDirectoryValue = true;
            }

            if (_LiveDeviceStatusService.RawDeviceStatus.ActiveInspectionCRC != _ActiveInspectionCRC)
            {
                _ActiveInspectionCRC = _LiveDeviceStatusService.RawDeviceStatus.ActiveInspectionCRC;
                pullInspectionDirectoryValue = true;
            }

            // A slot change is recorded here but does not by itself cause another pull, unlike in
            // the live status handler.
            if (_LiveDeviceStatusService.RawDeviceStatus.ActiveInspectionSlotNumber != _ActiveInspectionSlotNumber)
            {
                _ActiveInspectionSlotNumber = _LiveDeviceStatusService.RawDeviceStatus.ActiveInspectionSlotNumber;
            }

            // Pulls repeat until a completed read finds the change count and CRC unchanged.
            if (pullInspectionDirectoryValue)
            {
                _InspectionDirectoryValue.PullValueFromServer();
            }
        }

        void OnModelNumberValueUpdated(object sender, ClientRequestCompletedEventArgs e)
        {
           // The handler removes itself first, so it runs for one completion only; a read that
           // does not finish leaves _DeviceTypeID unchanged and is not retried.
           _ModelNumberValue.ClientRequestCompleted -= OnModelNumberValueUpdated;

           if (e.DataValueState == DataValueState.READ_FINISHED)
           {
               _DeviceTypeID = _ModelNumberValue.ActualValue;
           }
        }

        /// <summary>
        /// Rebuilds the toolbox from the device's list of tools that can still be added. Every tool
        /// starts as NOT_AVAILABLE, except those marked NOT_ALLOWED_SINGLETON. Tools whose numeric
        /// ID is in the list become ALLOWED. The toolbox keeps the fixed order below.
        /// </summary>
        void OnAvailableToolListValueUpdated(object sender, ClientRequestCompletedEventArgs e)
        {
            // Only a finished read rebuilds the toolbox; failed or other completions leave it
            // unchanged.
            if (e.DataValueState == DataValueState.READ_FINISHED)
            {
                List<ToolBoxEntry> unavailableList = new List<ToolBoxEntry>();

                unavailableList.Add(_ToolArea);
                unavailableList.Add(_ToolAverageGray);
                unavailableList.Add(_ToolBarcode);
                unavailableList.Add(_ToolBead);
                unavailableList.Add(_ToolBlemish);
                unavailableList.Add(_ToolBlob);
                unavailableList.Add(_ToolCamera);

                unavailableList.Add(_ToolCircleDetect);
                unavailableList.Add(_ToolEdge);
                unavailableList.Add(_ToolLineDetect);
                unavailableList.Add(_ToolLocateEx);
                unavailableList.Add(_ToolMatch);
                unavailableList.Add(_ToolMath);
                unavailableList.Add(_ToolMeasure);
                unavailableList.Add(_ToolObject);
                unavailableList.Add(_ToolLogic);

                foreach (ToolBoxEntry boxItem in unavailableList)
                {
                    // Singleton entries keep NOT_ALLOWED_SINGLETON through the reset, but the loop
                    // below still marks them ALLOWED if the device lists their ID.
                    if (boxItem.AddRule != AddToolRuleType.NOT_ALLOWED_SINGLETON)
                    {
                        boxItem.AddRule = AddToolRuleType.NOT_AVAILABLE;
                    }
                }

                foreach (EnumerationEntry item in _AvailableToolListValue.ActualValue)
                {
                    foreach (ToolBoxEntry boxItem in unavailableList)
                    {
                        // Matching is on numeric ID, and the break stops at the first matching
                        // entry, so each listed ID enables one tool; for example, a listed ID
                        // equal to _ToolBlob's makes Blob ALLOWED.
                        if (boxItem._NumericID == item.NumericID)
                        {
                            boxItem.AddRule = AddToolRuleType.ALLOWED;
                            break;
                        }
                    }
                }

                // The toolbox is cleared and refilled in list order, so observers see every entry
                // in the fixed order, whatever the device listed.
                _ToolBox.Clear();

                foreach (ToolBoxEntry item in unavailableList)
                {
                    _ToolBox.Add(item);
                }
                // An empty available list means no more tools can be added.
                IsMaxToolsReached = (AvailableToolListValue.ActualValue.Count <= 0);
            }
        }

        void OnIndustrialEthernetMapValueUpdated(object sender, PropertyChangedEventArgs e)
        {
           // Works like the data export handler, but for the industrial Ethernet map and its own
           // feature flag.
           if (!_FeatureFlags.SupportsFeatureIndustrialEthernetMaps)
           {
              return;
           }

           if (_ServiceState != ServiceStateType.SERVICE_RUNNING)
           {
              return;
           }

           if (e.PropertyName == "PendingValue")
           {
              if ((_IndustrialEthernetMapDataValue.DataValueState == DataValueState.WRITE_PENDING)
                  || (_IndustrialEthernetMapDataValue.DataValueState == DataValueState.VALUE_UNITIALIZED)
                  || (_IndustrialEthernetMapDataValue.DataValueState == DataValueState.READ_FINISHED)
                 )
              {
                 //
                 // NOTE: Send the "Pending" value to the map
                 //
                 byte[] pendingBytes = _IndustrialEthernetMapDataValue.PendingValue.ToArray();
                 if (pendingBytes == null || pendingBytes.Length == 0)
                 {
                    Debugger.Break();
                 }
                 // As with data export, a pending value that differs from the actual value is not
                 // loaded into the map.
                 if (!pendingBytes.SequenceEqual(_IndustrialEthernetMapDataValue.ActualValue.ToArray()))
                 {
                    return;
                 }

                 var memStream = new System.IO.MemoryStream(pendingBytes);
                 _IndustrialEthernetMap.FromStream(memStream);
              }
           }

           if (e.PropertyName == "IsPendingDiffFromActual")
           {
              // Keeps the map's changed flag in step with its data value.
              _IndustrialEthernetMap.IsMapChanged = _IndustrialEthernetMapDataValue.IsPendingDiffFromActual;
           }

        }

        void OnCalibrationSettingsValueUpdated(object sender, PropertyChangedEventArgs e)
        {
           if (ServiceState != ServiceStateType.SERVICE_RUNNING)
           {
              return;
           }

           // Only PendingValue changes matter, so settings follow local edits as well as values
           // read from the device.
           if (e.PropertyName != "PendingValue")
           {
              return;
           }

           byte[] calibSettingsBuffer = _CalibrationSettingsDataValue.PendingValue.ToArray();

           // An empty buffer is skipped, leaving the current calibration settings as they are.
           if (calibSettingsBuffer.Length == 0)
           {
              return;
           }

           System.IO.MemoryStream stream = new System.IO.MemoryStream(calibSettingsBuffer);
           BinaryReader reader = new BinaryReader(stream);

           // The reader is bounded by the buffer length, and listeners are told once parsing
           // returns.
           _CalibrationSettings.FromStream(reader, calibSettingsBuffer.Length);
           FirePropertyChanged("CalibrationSettings");   
        }

        #endregion

        #region InspectionOverride

        void OnCapturedInspectionReceived(object sender, EventArgs args)
        {
           // Relays the capture event to this service's own subscribers.
           this.FireEvent_CapturedInspectionReceived();
        }

        void OnCapturedInspectionFrozenForPreview(object sender, EventArgs args)
        {
           // Relays the frozen-for-preview event to this service's subscribers.
           this.FireEvent_CapturedInspectionFrozenForPreview();
        }

        void OnCapturedInspectionFrozenForTeach(object sender, EventArgs args)
        {
           // Relays the frozen-for-teach event to this service's subscribers.
           this.FireEvent_CapturedInspectionFrozenForTeach();
        }

        void OnBackgroundInspectionReceived(object sender, BackgroundInspectionCaptureServiceEventArgs e)
        {
           // The inspection is parsed before relaying, so subscribers receive parsed data.
           e.CapturedInspection.Parse();
           // The last change set index only moves forward: with 10 stored, an inspection at 8
           // leaves 10 and one at 12 stores 12.
           if (e.CapturedInspection.ChangeSetIndex > _InspectionCaptureService.LastChangeSetIndex)
           {
              _InspectionCaptureService.LastChangeSetIndex = e.CapturedInspection.ChangeSetIndex;
           }
           this.FireEvent_BackgroundInspectionReceived(e);
        }

        void OnBackgroundPreviewAborted(object sender, EventArgs args)
        {
           // Relays the aborted preview to this service's subscribers.
           this.FireEvent_BackgroundPreviewAborted();
        }

        void OnBackgroundTeachAborted(object sender, EventArgs args)
        {
           // Relays the aborted teach to this service's subscribers.
           this.FireEvent_BackgroundTeachAborted();
        }

        #endregion

        void AttachFixedValueList()
        {
            // Throws on a null Sensor, which is why setup builds the Sensor before calling this.
            if (Sensor == null)
            {
                throw new Exception("Attempt to attached fixed values with null sensor instance");
            }

            foreach (DataValue item in Sensor.DataValueSet.ValueSet.Items)
            {
                _RequestHandlerService.AttachDataValue(item);
            }
        }

        void DetachFixedValueList()
        {
            if (Sensor == null)
            {
                throw new Exception("Attempt to detached fixed values with null sensor instance");
            }

            // Detaches the same fixed value set from the request handler, one value at a time.
            foreach (DataValue item in Sensor.DataValueSet.ValueSet.Items)
            {
                _RequestHandlerService.DetachDataValue(item);
            }
        }

        public void AttachInspectionDataValues()
        {
            if (Sensor == null)
            {
                throw new Exception("Attempt to attached inspection data values with null sensor instance");
            }

            // Registers four groups for each tool in the active inspection: inputs, results,
            // commands and binned results.
            foreach (Tool tool in Sensor.Inspection.Tools)
            {
                foreach (DataValue item in tool.Inputs)
                {
                    _RequestHandlerService.AttachDataValue(item);
                }
                foreach (DataValue item in tool.Results)
                {
                    _RequestHandlerService.AttachDataValue(item);
                }
                foreach (CommandValue item in tool.Commands)
                {
                   _RequestHandlerService.AttachDataValue(item);
                }
                foreach (DataValue item in tool.BinnedResults)
                {
                    _RequestHandlerService.AttachDataValue(item);
                }
            }
        }

        public void AppendToolDataValues(Tool tool)
        {
            // Registers one tool's values in the same four groups as the full inspection attach;
            // it does not read the Sensor, so it has no Sensor null check.
            foreach (DataValue item in tool.Inputs)
            {
                _RequestHandlerService.AttachDataValue(item);
            }
            foreach (DataValue item in tool.Results)
            {
                _RequestHandlerService.AttachDataValue(item);
            }
            foreach (CommandValue item in tool.Commands)
            {
               _RequestHandlerService.AttachDataValue(item);
            }
            foreach (DataValue item in tool.BinnedResults)
            {
               _RequestHandlerService.AttachDataValue(item);
            }
        }

        public void DetachInspectionDataValues()
        {
            if (Sensor == null)
            {
                throw new Exception("Attempt to detached inspection data values with null sensor instance");
            }

            // Unlike the fixed-value detach, this makes no DetachDataValue calls; it disposes the
            // sensor's inspection.
            Sensor.Inspection.Dispose();
        }

        /// <summary>
        /// Wraps onComplete in a one-shot handler. The wrapper unsubscribes itself on the first
        /// completion, so onComplete runs once per attach, not once per later request on the same
        /// command. COMMAND_FAILED passes a CommandValueException and every other final
        /// state passes null. The wrapper is returned so a caller can detach it if the request
        /// never completes.
        /// </summary>
        static EventHandler<ClientRequestCompletedEventArgs> AttachOnCompletedAction(CommandValue commandValue, Action<CommandValueException> onComplete)
        {
            // The wrapper is set to null before the lambda is assigned so the lambda can refer to
            // itself when it unsubscribes.
            EventHandler<ClientRequestCompletedEventArgs> cbWrapper = null;
            cbWrapper = (s, e) =>
            {
                var cv = (CommandValue)s;
                // Unsubscribing before onComplete runs keeps the wrapper detached even if
                // onComplete throws.
                cv.ClientRequestCompleted -= cbWrapper;
                if (e.DataValueState == BelveTor.Model.Values.DataValueState.COMMAND_FAILED)
                {
                    onComplete(new CommandValueException(cv));
                    return;
                }

                onComplete(null);
            };

            // The wrapper is subscribed to this one command value, and the same delegate is
            // returned for a later manual removal.
            commandValue.ClientRequestCompleted += cbWrapper;
            return cbWrapper;
        }
    }

}
