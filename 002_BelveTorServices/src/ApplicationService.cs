using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Services
{
	public class ApplicationService : INotifyPropertyChanged
	{
		/// <summary>
		/// Created eagerly when the type initializes. The constructor registers series, starts
		/// emulator discovery and enables both discovery services, so the first touch of Instance
		/// runs all of that.
		/// </summary>
		private static ApplicationService _Instance = new ApplicationService();
		private readonly SensorSessionServiceChannels _ScopeChannels = Scope.SensorSessionService;
		private readonly NetworkNeighborhoodDiscoveryService _NetworkNeighborhoodDiscoveryService;
		private readonly SensorNeighborhoodDiscoveryService _SensorNeighborhoodDiscoveryService;
		private readonly EmulatorNeighborhoodDiscoveryService _EmulatorNeighborhoodDiscoveryService;

		private VESessionService _VESensorSessionService;
		private iVuSessionService _iVuSessionService;
		private BaseSensorDescriptor _currentDescriptor;
		protected ServiceStateType _ServiceState;

		public event EventHandler<ServiceFailureEventArgs> ServiceFailure;	// Register to be notified when a failure occurs
		public event EventHandler<ServiceEventArgs> ServiceEvent;

		/// <summary>
		/// When true, LoginSuccess fires even when the sensor reports that a login is required.
		/// </summary>
		public bool SkipAutoLogin = false;

		public SensorSessionServiceChannels ScopeChannels { get { return _ScopeChannels; } }

		private String _ServiceStatusInfo = "";
		public String ServiceStatusInfo
		{
			get { return _ServiceStatusInfo; }
			set
			{
				// Null is stored as empty so bound views never get null. The change notice fires
				// on every set, even when the text is unchanged.
				if (value == null) _ServiceStatusInfo = "";
				else _ServiceStatusInfo = value;
				FirePropertyChanged("ServiceStatusInfo");
			}
		}

		public enum PingerStateType : int
		{
			PINGER_NOT_USED,	// The pinger is not used, either because the application is in
								// offline mode or the client and sensor are both on the same machine
								// (use loopback), or because a PING is running
			PING_STARTED,		// The pinger has been started but it hasn't returned (timed out) yet
			DEVICE_NOT_FOUND,	// PING returned, but the device wasn't found
			DEVICE_FOUND		// PING returned, and the device was found
		}

		private readonly Ping _SensorPinger = new Ping();
		private PingerStateType _SensorPingerState = PingerStateType.PINGER_NOT_USED;

		public PingerStateType SensorPingerState
		{
			get { return _SensorPingerState; }
			set { _SensorPingerState = value; }
		}

		public event EventHandler<BaseSensorDescriptor> LoginRequired;
		public event EventHandler<BaseSensorDescriptor> LoginSuccess;
		public event EventHandler<BaseSensorDescriptor> ConnectionSuccess;

		private void FireLoginRequiredEvent(BaseSensorDescriptor descriptor)
		{
			if (LoginRequired != null)
				LoginRequired(this, descriptor);
		}
		private void FireLoginSuccessEvent(BaseSensorDescriptor descriptor)
		{
			if (LoginSuccess != null)
				LoginSuccess(this, descriptor);
		}
		private void FireConnectionSuccessEvent(BaseSensorDescriptor descriptor)
		{
			if (ConnectionSuccess != null)
				ConnectionSuccess(this, descriptor);
		}

		public ServiceStateType ServiceState
		{
			get { return _ServiceState; }
			protected set
			{
				// Notifies only on a real change; setting the same state again raises nothing.
				if (value != _ServiceState)
				{
					_ServiceState = value;
					FirePropertyChanged("ServiceState");
					FireServiceEvent(ServiceState);
				}
			}
		}

		protected virtual void FireServiceEvent(ServiceStateType serviceState)
		{
			if (ServiceEvent != null)
			{
				ServiceEvent(this, new ServiceEventArgs(serviceState));
			}
		}

		private ApplicationService()
		{
			_NetworkNeighborhoodDiscoveryService = new NetworkNeighborhoodDiscoveryService();
			_SensorNeighborhoodDiscoveryService = new SensorNeighborhoodDiscoveryService();
			// Only these three series are discovered. A new family also needs branches in
			// SetSensorSessionService and CheckFirmwareProtocolVersion.
			_SensorNeighborhoodDiscoveryService.RegisterSensorSeriesID(ProductFamily.BANNER_SENSOR_SERIES_VE);
			_SensorNeighborhoodDiscoveryService.RegisterSensorSeriesID(ProductFamily.BANNER_SENSOR_SERIES_IVU);
			_SensorNeighborhoodDiscoveryService.RegisterSensorSeriesID(ProductFamily.BANNER_SENSOR_SERIES_VE_OLD);
			// Hooked once here, before any SendAsync, so every completed ping reaches the handler.
			_SensorPinger.PingCompleted += OnSensorPingCompleted;
			MaintenanceService = new MaintenanceService();
			LoginService = new UserLoginService();
			// Login queries run over the same maintenance service instance the connection sequence
			// starts.
			LoginService._maintenanceService = MaintenanceService;
			_EmulatorNeighborhoodDiscoveryService = new EmulatorNeighborhoodDiscoveryService();
			_VESensorSessionService = new VESessionService();
			_iVuSessionService = new iVuSessionService();
			_EmulatorNeighborhoodDiscoveryService.DiscoverEmulators(ProductFamily.Families);

			// Sensor discovery reports through the VE session's discovery status for every family.
			_SensorNeighborhoodDiscoveryService.ChannelStatus = _VESensorSessionService.ChannelStatusSensorDiscovery;
			_SensorNeighborhoodDiscoveryService.IsEnabled = true;
			_NetworkNeighborhoodDiscoveryService.IsEnabled = true;
		}

		public static ApplicationService Instance
		{
			get { return _Instance; }
		}

		public NetworkNeighborhoodDiscoveryService NetworkNeighborhoodDiscoveryService
		{
			get { return _NetworkNeighborhoodDiscoveryService; }
		}

		public SensorNeighborhoodDiscoveryService SensorNeighborhoodDiscoveryService
		{
			get { return _SensorNeighborhoodDiscoveryService; }
		}

		public EmulatorNeighborhoodDiscoveryService EmulatorNeighborhoodDiscoveryService
		{
			get { return _EmulatorNeighborhoodDiscoveryService; }
		}

		public VESessionService VESensorSessionService
		{
			get { return _VESensorSessionService;  }
		}
		public iVuSessionService iVuSessionService
		{
			get { return _iVuSessionService; }
		}

		public SessionService SensorSessionService { get; private set; }


		public MaintenanceService MaintenanceService { get; private set; }
		public UserLoginService LoginService { get; private set; }

		/// <summary>
		/// A null descriptor is ignored without notice. Otherwise this runs ping, then maintenance
		/// channel, firmware check and login decision. The session itself starts only in
		/// StartSessionService.
		/// </summary>
		public void StartService(BaseSensorDescriptor descriptor)
		{
			if (descriptor == null)
				return;

			StartPinging(descriptor);
		}

		public void StartPinging(BaseSensorDescriptor sensorDescriptor)
		{
			// Stored before pinging because the completion handler and every later step read it; a
			// second call retargets a sequence already running.
			_currentDescriptor = sensorDescriptor;

			ServiceStatusInfo = "Detecting Sensor: Pinging";
			// Ping the device to start establishing the command channel (aka maintenance channel)
			// If the ping completes, the OnSensorPingCompleted method
			// will be called. If the ping does not complete, OnSensorPingCompleted will
			// not be called
			var ipAddress = new System.Net.IPAddress(sensorDescriptor.IPAddress.AddressBytes);
			bool isPingPending = SensorPingerState == PingerStateType.PING_STARTED;
			SensorPingerState = PingerStateType.PING_STARTED;

			// The single Ping instance allows one pending async request. SendAsync throws
			// InvalidOperationException while another is in progress, so any earlier ping is
			// cancelled first (only while one is pending: Mono throws when none is).
			if (isPingPending)
				_SensorPinger.SendAsyncCancel();
			try
			{
				ScopeChannels.Pinging.State = true;	// Set the pinging scope
				_SensorPinger.SendAsync(ipAddress, ChannelConstants._SENSOR_DETECTION_PING_TIMEOUT_MSEC, sensorDescriptor.IPAddress);
			}
			catch (Exception) // But don't care
			{
				// When SendAsync throws, the completion handler never runs, so the maintenance
				// channel is not started and the attempt ends here with only the status text.
				SensorPingerState = PingerStateType.PINGER_NOT_USED;
				ScopeChannels.Pinging.State = false; // Set the pinging scope
				ServiceStatusInfo = "Establishing Connection: Command Channel (Ping: Exception)";
			}
		}

		// Here, we wait to attempt to establish the maintc channel until AFTER the ping
		// has reported that a sensor is out there. OnSensorPingCompleted runs
		// in the main thread asynchronously when the ping completes.
		protected void OnSensorPingCompleted(object sender, PingCompletedEventArgs e)
		{

			String statusStr = "";
			// A failed ping does not stop the sequence. The reply only sets the pinger state,
			// latched error and status text; maintenance start is attempted in every case.
			ScopeChannels.Pinging.State = false; // Clear the pinging scope

			if (e.Reply == null) // Wasn't really defined in older versions of the framework, but we want to be sure it is not null
			{
				_SensorPingerState = PingerStateType.DEVICE_NOT_FOUND;
				RuntimeError.Latch(ErrorLocationType.SENSOR_PINGER, ErrorCodeType.E_SENSOR_PING_FAILED, "PING failed to detect the sensor at the specified IP address");
				ScopeChannels.SetPingingFailed();
				statusStr = "(Ping: Did Not Function)";
			}
			else
				if (e.Reply.Status == IPStatus.Success)
				{
					_SensorPingerState = PingerStateType.DEVICE_FOUND;
					statusStr = "(Ping: Device Found)";				}
				else
				{
					_SensorPingerState = PingerStateType.DEVICE_NOT_FOUND;
					RuntimeError.Latch(ErrorLocationType.SENSOR_PINGER, ErrorCodeType.E_SENSOR_PING_FAILED, "PING failed to detect the sensor at the specified IP address");
					ScopeChannels.SetPingingFailed();
					statusStr = "(Ping: " + e.Reply.Status.ToString() + ")";
				}

			ServiceStatusInfo = "Establishing Connection: Command Channel " + statusStr;

			// Uses the descriptor current at completion time, which may differ from the pinged one
			// if StartPinging ran again.
			StartMaintenanceService(_currentDescriptor);
		}

		private void StartMaintenanceService(BaseSensorDescriptor descriptor) // Called after ping
		{
			// Prevents a double start. The handler is subscribed only here and removed in
			// StopMaintenanceService.
			if (MaintenanceService.ServiceState != ServiceStateType.SERVICE_RUNNING && MaintenanceService.ServiceState != ServiceStateType.SERVICE_STARTING)
			{
				MaintenanceService.ServiceEvent -= OnMaintenanceServiceEvent;
				MaintenanceService.ServiceEvent += OnMaintenanceServiceEvent;
				MaintenanceService.StartService(descriptor);
				MaintenanceService.StartThreads();
			}
		}

		// This is called when the maintenance service has connected (sensed the device, transmitted the maintenance ID and received the answer back).
		// Here it checks the firmware version and whether a login is required.
		private void OnMaintenanceServiceEvent(object sender, ServiceEventArgs e)
		{
			// Both ABORTED and STOPPED count as a failed connection. This service is stopped only if
			// its own state is RUNNING.
			if (e.State == ServiceStateType.SERVICE_ABORTED || e.State == ServiceStateType.SERVICE_STOPPED )
			{
			    RuntimeError.Latch(ErrorLocationType.LOCATION_APPLICATIONSERVICE, ErrorCodeType.MaitenanceServiceFailed, "The maintenanceService connection failed");
				_currentDescriptor.IsConnecting = false;
				if (ServiceState == ServiceStateType.SERVICE_RUNNING)
				{
					StopService(true, "Connection attempt failed: MaintenanceService");
				}
			}
			else
				if (e.State == ServiceStateType.SERVICE_RUNNING)
				{
					int firmwareProtocolNum = 0;
					// On failure no event fires; the reason has already been latched and
					// registered inside the check.
					bool passFWCheck = CheckFirmwareProtocolVersion(_currentDescriptor, out firmwareProtocolNum);
					if (passFWCheck)
					{
						// Save the firmware version
						_currentDescriptor.SensorFirmwareProtocolVersion = firmwareProtocolNum;

						bool isLoginRequired = IsLoginRequired(_currentDescriptor, firmwareProtocolNum);
						if (RuntimeError.RecordedErrors.Count > 0)
						{
							_currentDescriptor.IsConnecting = false;
						}
						else if (isLoginRequired && !SkipAutoLogin)
						{
							FireLoginRequiredEvent(_currentDescriptor);
						}
						else
						{
							FireLoginSuccessEvent(_currentDescriptor);
						}
					}
				}
		}

		/// <summary>
		/// Requires a descriptor that passed the firmware check, since its saved protocol version
		/// is handed to the session. Earlier errors are cleared before starting.
		/// </summary>
		public void StartSessionService()
		{
			_currentDescriptor.IsConnecting = true;
			RuntimeError.ClearAllEntries();
			// Select the session service by sensor type
			SetSensorSessionService(_currentDescriptor);
			// Store the firmware version of the sensor
			SensorSessionService.SetSensorFirmwareProtocolVersion(_currentDescriptor.SensorFirmwareProtocolVersion);
			SensorSessionService.StartService(_currentDescriptor);
			FireConnectionSuccessEvent(_currentDescriptor);
	   }

		/// <summary>
		/// An unknown series leaves SensorSessionService as it was, possibly null. The maintenance
		/// service is attached only if none is set yet.
		/// </summary>
		public void SetSensorSessionService(BaseSensorDescriptor descriptor)
		{
			string seriesID = descriptor.SeriesID;
			if (seriesID == ProductFamily.BANNER_SENSOR_SERIES_IVU)
				SensorSessionService = _iVuSessionService;
			else
			if (seriesID == ProductFamily.BANNER_SENSOR_SERIES_VE ||
				seriesID == ProductFamily.BANNER_SENSOR_SERIES_VE_OLD)
				SensorSessionService = _VESensorSessionService;

			if (SensorSessionService.MaintenanceService == null)
				SensorSessionService.MaintenanceService = MaintenanceService;
		}

		public bool CheckFirmwareProtocolVersion(BaseSensorDescriptor descriptor, out int firmwareProtocolNum)
		{
			bool passFWCheck = false;
			firmwareProtocolNum = 0;

			// Cleared so the error count checked below reflects only this check.
			if (RuntimeError.RecordedErrors.Count > 0)
				RuntimeError.ClearAllEntries();

			// When maintenance is not running, this returns false with version 0 and latches
			// nothing.
			if (MaintenanceService.ServiceState == ServiceStateType.SERVICE_RUNNING)
			{
				//First check to see if this firmware is supported
				SensorInfo2 si = MaintenanceService.DownloadSensorInfoFromSensor();

				// The series reported by the sensor overrides the discovered one. Any series other
				// than iVu is flagged as VE.
				descriptor.SeriesID = si.Series;
				SensorDescriptor sensorDescriptor = descriptor as SensorDescriptor;
				if (sensorDescriptor != null)
				{
					if (descriptor.SeriesID == ProductFamily.BANNER_SENSOR_SERIES_IVU)
						sensorDescriptor.IsiVuSensor = true;
					else
						sensorDescriptor.IsVESensor = true;
				}

				descriptor.IsIncompatible = false;

				int min = 0;
				int max = 0;
				// An unknown series keeps min 0 and max 0, so any version above 0, for example 4,
				// latches E_PROTOCOL_TOO_HIGH.
				if (descriptor.SeriesID == ProductFamily.BANNER_SENSOR_SERIES_VE || descriptor.SeriesID == ProductFamily.BANNER_SENSOR_SERIES_VE_OLD)
				{
					min = Versions.VEFirmwareProtocolMinimum;
					max = Versions.VEFirmwareProtocolMaximum;
				}
				else
				if (descriptor.SeriesID == ProductFamily.BANNER_SENSOR_SERIES_IVU)
				{
					min = Versions.iVuFirmwareProtocolMinimum;
					max = Versions.iVuFirmwareProtocolMaximum;
				}

				firmwareProtocolNum = si.FirmwareProtocolVersion;

				// Both bounds are inclusive: min <= version <= max passes.
				if (max < firmwareProtocolNum)
					RuntimeError.Latch(ErrorLocationType.LOCATION_APPLICATIONSERVICE, ErrorCodeType.E_PROTOCOL_TOO_HIGH, "The sensor device dictionary is too new to be supported");
				else
				if (firmwareProtocolNum < min)
					RuntimeError.Latch(ErrorLocationType.LOCATION_APPLICATIONSERVICE, ErrorCodeType.E_PROTOCOL_TOO_LOW, "The sensor device dictionary is too old to be supported");

				// Any latched error fails the check, including one raised while downloading the
				// sensor info.
				if (RuntimeError.RecordedErrors.Count > 0)
				{
					descriptor.IsConnecting = false;
					RuntimeError.RegisterFirst();
					return passFWCheck;
				}

				passFWCheck = true;
			}
			return passFWCheck;
		}

		public bool IsLoginRequired(BaseSensorDescriptor descriptor, int firmwareProtocolNum)
		{
			if (RuntimeError.RecordedErrors.Count > 0)
				RuntimeError.ClearAllEntries();
			bool isLoginRequired = true;

			try
			{
				isLoginRequired = LoginService.IsLoginRequired(firmwareProtocolNum);
			}
			catch
			{
				// Any exception from the login query is reported as the sensor being unreachable.
				// False is returned both here and on latched errors, so callers must check
				// RecordedErrors to tell failure from "no login needed".
				descriptor.IsConnecting = false;
				RuntimeError.Latch(ErrorLocationType.LOCATION_APPLICATIONSERVICE, ErrorCodeType.MaitenanceServiceFailed, "The sensor cannot be found on the network");
				RuntimeError.RegisterFirst();
				return false;
			}

			if (RuntimeError.RecordedErrors.Count > 0)
			{
				RuntimeError.RegisterFirst();
				return false;
			}

			return isLoginRequired;
		}

		public uint AttemptLogin(string username, string password,  ushort requestID, out uint token)
		{
			// Returns the login service's status code; the token is valid only as that service
			// defines it.
			return LoginService.UserLoginByStandardImporHeaderID(username, password, _currentDescriptor, requestID, out token);
		}

		public void StopService(bool isAborted = false, string abortInfo = "")
		{
			// The descriptor is cleared first, then session services are stopped before the
			// maintenance service.
			_currentDescriptor = null;
			StopSessionService(false, "");
			StopMaintenanceService(false);
		}

		public void StopMaintenanceService(bool isAborted = false)
		{
			if (MaintenanceService != null)
			{
				// ABORTED is included so an aborted channel still gets its handler removed and
				// threads stopped; STOPPED is skipped.
				if (MaintenanceService.ServiceState == ServiceStateType.SERVICE_STARTING || MaintenanceService.ServiceState == ServiceStateType.SERVICE_RUNNING ||
							MaintenanceService.ServiceState == ServiceStateType.SERVICE_ABORTED)
				{
					MaintenanceService.ServiceEvent -= OnMaintenanceServiceEvent;
					MaintenanceService.StopService(isAborted);
					MaintenanceService.StopThreads();
				}
			}
		}

		public void DisposeMaintenanceService()
		{
			StopMaintenanceService(false);
		}

		public void StopSessionService(bool isAborted = false, string abortInfo = "")
		{
			// Both family sessions are checked, not only SensorSessionService; only STARTING or
			// RUNNING ones are stopped.
			if (VESensorSessionService != null)
			{
				if (VESensorSessionService.ServiceState == ServiceStateType.SERVICE_STARTING || VESensorSessionService.ServiceState == ServiceStateType.SERVICE_RUNNING)
				{
					VESensorSessionService.StopService(isAborted, abortInfo);
				}
			}
			if (iVuSessionService != null)
			{
				if (iVuSessionService.ServiceState == ServiceStateType.SERVICE_STARTING || iVuSessionService.ServiceState == ServiceStateType.SERVICE_RUNNING)
				{
					iVuSessionService.StopService(isAborted, abortInfo);
				}
			}
		}
		public void DisposeSessionService()
		{
			if (SensorSessionService != null)
				SensorSessionService.Dispose();
		}

		/// <summary>
		/// Instance keeps returning this object afterwards, holding disposed members.
		/// </summary>
		public virtual void Dispose()
		{
			_SensorPinger.Dispose();
			LoginService.Dispose();
			StopService(false, "");
			MaintenanceService.Dispose();
			VESensorSessionService.Dispose();
			iVuSessionService.Dispose();
		}

		#region INotifyPropertyChanged Members:

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void FirePropertyChanged(string propertyID)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyID));
		}

		#endregion
	}
}
