using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

using log4net;

using BelveTor.Common.Collections;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.SystemDebugLog;
using BelveTor.Model.Values;
using BelveTor.Model.ScopeServer;
using BelveTor.Networking;

namespace BelveTor.Services.SystemDebugLog
{
	/// <summary>
	/// Service that connects to the sensor's system log channel, decodes fixed-size log records
	/// into LogEvent objects and keeps a bounded, lock-protected list of them.
	/// </summary>
	public class SystemDebugLogService : IService, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var handlers = PropertyChanged;
			if (handlers != null)
			{
				// Property change notifications are wrapped in a scope sentinel so their duration
				// shows on the service's scope channel.
				using (new ScopeSentinel(_ScopeChannels.FirePropertyChanged, true))
				{
					handlers.Invoke(this, new PropertyChangedEventArgs(propertyName));
				}
			}
		}


		public event EventHandler<ServiceEventArgs> ServiceEvent;

		/// <summary>
		/// Raised only from the ServiceState setter, so listeners see each distinct state change
		/// once.
		/// </summary>
		private void FireServiceEvent(ServiceStateType serviceState)
		{
			var handlers = ServiceEvent;
			if (handlers != null)
			{
				using (new ScopeSentinel(_ScopeChannels.FireServiceStateEvent, true))
				{
					handlers.Invoke(this, new ServiceEventArgs(serviceState));
				}
			}
		}
		#region Constants
		// How long to wait, in millisceonds, before concluding that the capture port has closed.
		static readonly int TRANSMIT_COMPLETION_TIMEOUT_MSEC = 10;

		// How long to wait, in millisceonds, between reception of data to determine a transaction has finished.
		static readonly int RECEIVE_DETECTION_TIMEOUT_MSEC = 50;

		// How long to wait, in millisceonds, between check for receive data to determine a transaction has finished.
		static readonly int RECEIVE_COMPLETION_TIMEOUT_MSEC = 1;

		#endregion
		readonly ServiceChannels _ScopeChannels = Scope.SystemLogService;

		#region EventTable property

		byte[] _EventTable;
		// read-only
		public byte[] EventTable
		{
			get { return _EventTable; }
			private set
			{
				// The raw table is kept as given, and every assignment rebuilds the event factory
				// from it, so later log records are decoded with the current dictionary.
				_EventTable = value;

				using (MemoryStream ms = new MemoryStream(value))
				{
					_EventFactory = new LogEventFactory(ms, _Dictionary);
				}

				NotifyPropertyChanged();
			}
		}
		#endregion

		#region Events property

		object _EventsLock = new object();

		/// <summary>
		/// Returns a copy that shares _EventsLock, so readers of the copy and the ingestion thread
		/// serialize on the same lock.
		/// </summary>
		public DispatchedBulkObservableCollection<LogEvent> GetEventsDispatchedCopy()
		{
			lock(_EventsLock)
			{
				return _Events.CreateDispatchedCopy(_EventsLock);
			}
		}
		#endregion

		#region HourCount property

		uint _HourCount;
		// read-only
		public uint HourCount
		{
			get { return _HourCount; }
			private set
			{
				_HourCount = value;
				NotifyPropertyChanged();
			}
		}
		#endregion

		#region BootNumber property

		uint _BootNumber;
		// read-only
		public uint BootNumber
		{
			get { return _BootNumber; }
			private set
			{
				_BootNumber = value;
				NotifyPropertyChanged();
			}
		}
		#endregion

		#region UpTime property

		TimeSpan _UpTime;
		// read-only
		public TimeSpan UpTime
		{
			get { return _UpTime; }
			private set
			{
				_UpTime = value;
				NotifyPropertyChanged();
			}
		}
		#endregion

		#region ClockTicsPerSecond property

		ulong _ClockTicksPerSecond;
		// read-only
		public ulong ClockTicksPerSecond
		{
			get { return _ClockTicksPerSecond; }
			private set
			{
				_ClockTicksPerSecond = value;
				NotifyPropertyChanged();
			}
		}
		#endregion

		#region LogEntrySize property

		uint _LogEntrySize;
		// read-only
		public uint LogEntrySize
		{
			get { return _LogEntrySize; }
			private set
			{
				_LogEntrySize = value;
				NotifyPropertyChanged();
			}
		}
		#endregion

		public event Action LogCleared;

		/// <summary>
		/// One logger per class, named after the declaring type.
		/// </summary>
		static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		DeviceDictionary _Dictionary;

		LogEventFactory _EventFactory;

		BulkObservableCollection<LogEvent> _Events;

		/// <summary>
		/// The three timeout constants above are handed to the capture channel here; changing them
		/// changes how it detects transaction boundaries and a closed port.
		/// </summary>
		readonly CaptureChannel _CapturePort = new CaptureChannel("System Debug Log", ErrorLocationType.PORT_SYSTEM_LOG_CAPTURE, Scope.SystemLogChannel, ChannelConstants.DEBUG_LOG_CHANNEL_TX_BUFFER_SIZE, ChannelConstants.DEBUG_LOG_CHANNEL_RX_BUFFER_SIZE, TRANSMIT_COMPLETION_TIMEOUT_MSEC, RECEIVE_DETECTION_TIMEOUT_MSEC, RECEIVE_COMPLETION_TIMEOUT_MSEC);

		ServiceStateType _ServiceState;

		int _maxEvents;

		XMLFileValue _xmlFileValue;

		public SystemDebugLogService()
		{
			// This channel is always prepared to make a connection.
			_CapturePort.ChannelStatus.SetPreClosed(ServicePortAssignments.SystemLogChannel);

			_CapturePort.PortStateEvent += OnPortStateEvent;
			_CapturePort.CaptureEvent += OnCaptureEvent;

			_Events = new BulkObservableCollection<LogEvent>();
		}
				
		public void StartThreads()
		{
			_CapturePort.StartThread();
		}

		public void StopThreads()
		{
			_CapturePort.StopThread();		
		}

		IPv4Address _ipAddress;
		int _portNumber;

		/// <summary>
		/// Allowed only from stopped or aborted; the connection is not opened here but in
		/// OnFinishServiceStart once the event table arrives.
		/// </summary>
		public void StartService(Sensor sensor, int maxEvents)
		{
			using (new ScopeSentinel(_ScopeChannels.Start, true))
			{
				if (ServiceState != ServiceStateType.SERVICE_STOPPED && ServiceState != ServiceStateType.SERVICE_ABORTED)
				{
					_ScopeChannels.SetStartWhenNotStopped();
					throw new InvalidOperationException("Service already started");
				}

				// Guards against opening a second connection over one that survived a previous
				// stop.
				if (_CapturePort.IsConnected)
					throw new Exception("Attempt to start service when capture port is already connected.");

				// Get the defaults
				_Dictionary = sensor.Dictionary;
				_ipAddress = sensor.Descriptor.IPAddress;
				_portNumber = ServicePortAssignments.SystemLogChannel;
				_maxEvents = maxEvents;

				// State must be STARTING before the pull below, because OnFinishServiceStart
				// rejects any other state.
				ServiceState = ServiceStateType.SERVICE_STARTING;

				// Get the Log Event Factory XML file.  This is how we will read the log entrties and turn them into strings.
				// The service must be started when we set the _xmlFileValue.ActualValue, because this causes the LogEventFactory to be created.
				try
				{
					_xmlFileValue = (XMLFileValue)sensor.GetDataValue("Sensor.Info.LogEventTable");
					// The handler is attached before the pull so a reply that arrives quickly is
					// not missed.
					_xmlFileValue.PropertyChanged += OnFinishServiceStart;
					_xmlFileValue.PullValueFromServer();
				}
				catch (Exception ex)
				{
					if (_xmlFileValue != null)
						_xmlFileValue.PropertyChanged -= OnFinishServiceStart;
					Log.ErrorFormat("Exception SystemDebugLogService::StartService:\r\n{0}", ex.Message);
					throw ex;
				}
			}
		}

		/// <summary>
		/// Second half of startup: runs when the event table value reports a PendingValue change,
		/// builds the factory, clears old events and then connects.
		/// </summary>
		void OnFinishServiceStart(object sender, PropertyChangedEventArgs e)
		{
			// Other property changes on the table value are ignored; only PendingValue completes
			// the start.
			if (e.PropertyName != "PendingValue") { return; }

			if (ServiceState != ServiceStateType.SERVICE_STARTING)
				throw new InvalidOperationException("Service not started when OnFinishServiceStart called");

			// Derive the event factory.

			try
			{
				// Setting EventTable builds the LogEventFactory, which must exist before any log
				// entries are received.
				EventTable = _xmlFileValue.ActualValue.ToArray();
			}
			catch (Exception ex)
			{
				_xmlFileValue.PropertyChanged -= OnFinishServiceStart;
				Log.ErrorFormat("Exception SystemDebugLogService::StartService:\r\n{0}", ex.Message);
				throw ex;
			}

			// Release the XMLFileValue
			_xmlFileValue.PropertyChanged -= OnFinishServiceStart;

			lock(_EventsLock)
			{
				_Events.Clear();
			}
			// Connecting last means OnPortStateEvent sees a ready factory and an empty event list.
			_CapturePort.OpenConnection(_ipAddress.Text, _portNumber, ChannelConstants.CONNECT_TIMED_OUT_MSEC);
		}


		// Stopping the service aborts the capture port.
		public void StopService(bool isAborted = false)
		{
			using (new ScopeSentinel(_ScopeChannels.Stop, true))
			{
				// By convention, Stop returns if the service is not initialized.
				if (ServiceState != ServiceStateType.SERVICE_STARTING && ServiceState != ServiceStateType.SERVICE_RUNNING)
				{
					_ScopeChannels.SetStopWhenNotRunning();
					return;
				}

				if (ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN)
				{
					_ScopeChannels.SetStopWhenAlreadyStopping();
					return;
				}

				if (_xmlFileValue != null)
					_xmlFileValue.PropertyChanged -= OnFinishServiceStart;

				// Close the connection
				if(_CapturePort.IsConnected)
					_CapturePort.CloseConnection(true);

				// Settled before the fields are cleared, so listeners see the final state first.
				ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;

				if (isAborted)
				{
					_ScopeChannels.Aborted.PulseHigh(1);
				}

				// Clear the definitions

				_Dictionary = null;
				_ipAddress = null;
				_portNumber = 0;
				_maxEvents = 0;

				// Scope
				_ScopeChannels.Running.State = false;
			}
		}

		/// <summary>
		/// A connection moves the service to RUNNING and starts receiving; a remote close, receive
		/// timeout or remote error stops it as aborted.
		/// </summary>
		void OnPortStateEvent(object sender, ChannelStateEventArgs e)
		{
			if (e.EventType == ChannelStateType.CONNECTED)
			{
				ServiceState = ServiceStateType.SERVICE_RUNNING;

				// Scope
				_ScopeChannels.Running.State = true;

				// Receiving is one buffer at a time; OnCaptureEvent requests the next read after
				// each payload.
				_CapturePort.BeginReceive(new ReceiveBuffer(0));
			}
			else if (e.EventType == ChannelStateType.CONNECTION_LOST || e.EventType == ChannelStateType.CONNECTION_ABORTED)
			{
				StopService(isAborted: true);
			}
		}

		#region Capture Port Ingestion

		/// <summary>
		/// Dispatches on the payload type of the standard export header; unknown types are skipped
		/// but the next receive is still posted.
		/// </summary>
		void OnCaptureEvent(object sender, CaptureChannelEventArgs e)
		{
			// On capture port:

			//  Debug Log Export Header

			if (e.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DEBUG_LOG_HEADER)
			{
				DebugLogExportHeader logHeader = new DebugLogExportHeader();
				logHeader.FromStream(e.ReceiveBuffer.Reader);

				// The header's tick rate and entry size are used by every later entry payload and
				// idle conversion, so it must arrive before entries are processed.
				ClockTicksPerSecond = logHeader.ClockTicsPerSecond;
				LogEntrySize = logHeader.LogEntrySize;
			}

			//  Debug Log Entries

			else if (e.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DEBUG_LOG_ENTRIES)
			{
				ProcessDebugLogEntries(e);
			}

			//  Debug Log Idle

			else if (e.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DEBUG_LOG_EMPTY_ENTRY)
			{
				DebugLogIdleEvent idleEvent = new DebugLogIdleEvent();
				idleEvent.FromStream(e.ReceiveBuffer.Reader);

				HourCount = idleEvent.HourCounter;
				// Sensor clock ticks are converted with the rate from the last header; e.g.
				// 3,000,000 ticks at 1,000,000 ticks per second gives 3 seconds.
				UpTime = SensorTimeConverter.ToTimeSpan(idleEvent.TimeStamp, ClockTicksPerSecond);
				BootNumber = idleEvent.BootNumber;
			}

			//  Debug Log Clear

			else if (e.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DEBUG_LOG_RESET)
			{
				ClearLog();
			}
            
			// Posted after every payload; without it the channel stops receiving.
			_CapturePort.BeginReceive(new ReceiveBuffer(0));
		}

		/// <summary>
		/// Empties the local list under the lock, then tells LogCleared subscribers.
		/// </summary>
		private void ClearLog()
		{
			lock (_EventsLock)
			{
				_Events.Clear();
			}

			if (LogCleared != null)
			{
				LogCleared();
			}
		}

		/// <summary>
		/// Reads as many whole records as the buffer holds, each LogEntrySize bytes of which the
		/// first 340 are decoded.
		/// </summary>
		private void ProcessDebugLogEntries(CaptureChannelEventArgs e)
		{
			BinaryReader reader = e.ReceiveBuffer.Reader;

			// Since we can't reset the log entry size, we must have data for at least one LogEntry (340-bytes) before we
			// continue processing.

			if (LogEntrySize < LogEntry.SIZE_BYTES)
			{
				// With no valid entry size from a header, the whole buffer is dropped rather than
				// misread.
				Log.Error("Log entry size (" + LogEntrySize + ") was smaller than minimum size (" + LogEntry.SIZE_BYTES + ")");
				return;
			}

			// Events are built in a local list so the shared collection is locked only once, for a
			// single bulk add.
			List<LogEvent> logEvents = new List<LogEvent>();

			// Check for remaining buffer

			while (reader.BaseStream.Position + LogEntry.SIZE_BYTES <= reader.BaseStream.Length)
			{
				// Get the log entry
				LogEntry logEntry = new LogEntry();
				// Each record advances 340 bytes here plus the padding below; e.g. a size of 384
				// skips 44 bytes per record.
				logEntry.FromStream(reader);

				// Skip any unused portions of the record. Possible bloat is being built into individual
				// logs to allow for future expansion without needing to change the log entry size.
				reader.ReadBytes((int) LogEntrySize - LogEntry.SIZE_BYTES);

				// Debug logs are normally ignored unless the user has explicitly asked them to
				// be collected. This is a usability feature that was requested becasue it's expected
				// that the number of debug log events will so far outweigh real events that someone
				// who wants to see them will in effect have to go looking for them. By safe-guarding
				// this by default, instead it becomes a place where someone "already doing implementation"
				// can look at the debug logs.

				if (logEntry.IsDebugLog == false || CollectDebugLogEvents == true)
				{
					// Create and report the log event.
					LogEvent logEvent = _EventFactory.CreateLogEvent(logEntry, ClockTicksPerSecond);

					logEvents.Add(logEvent);
					Log.Debug(logEvent);
				}
			}

			// Check for remaining buffer

			if (reader.BaseStream.Position < reader.BaseStream.Length)
			{
				// Leftover bytes shorter than 340 are left unread and only logged.
				Log.Error("Buffer size (" + reader.BaseStream.Length + ") was not a multiple of the log entry size (" + LogEntrySize + ")");
			}

			// Update Hour Count, Up Time, and Boot Number

			if (logEvents.Count > 0)
			{
				// The newest event in the batch sets the hour count, uptime and boot number.
				LogEvent lastEvent = logEvents[logEvents.Count - 1];
				HourCount = lastEvent.HourCount;
				UpTime = lastEvent.Timestamp;
				BootNumber = lastEvent.BootNumber;
			}

			// Add the events

			lock (_EventsLock)
			{
				_Events.AddRange(logEvents);

				// Trim any excess events above the max
				var numOverages = _Events.Count - _maxEvents;
				if (numOverages > 0)
				{
					// Remove the overages from the front of the BulkObsrvableCollection
					_Events.RemoveRange(0, numOverages);
				}
			}
		}
		#endregion

		#region State Properties

		public ChannelStatus ChannelStatus
		{
			get { return _CapturePort.ChannelStatus; }
		}
		// read-only
		public ServiceStateType ServiceState
		{
			get { return _ServiceState; }
			private set
			{
				// Event fires only on an actual change, so setting the same state twice is silent.
				if (_ServiceState != value)
				{
					_ServiceState = value;

					FireServiceEvent(_ServiceState);
				}
			}
		}
		#endregion

		/// <summary>
		/// Read on the ingestion thread for each record; a change affects only records received
		/// afterward.
		/// </summary>
		bool _CollectDebugLogEvents;

		public bool CollectDebugLogEvents
		{
			get { return _CollectDebugLogEvents; }
			set
			{
				if(value != _CollectDebugLogEvents)
				{
					_CollectDebugLogEvents = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
