using System;
using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Services
{
	/// <summary>
	/// Receives inspection results one at a time over a capture channel. At most one
	/// CapturedInspection is pending, and each finished one goes to subscribers after the next
	/// receive has been started.
	/// </summary>
	public class BackgroundInspectionCaptureService : IService
	{
		private ServiceStateType _ServiceState = ServiceStateType.SERVICE_STOPPED;
		public event EventHandler<ServiceEventArgs> ServiceEvent;
		private void FireServiceEvent(ServiceStateType serviceState)
		{
			// Copied to a local so an unsubscribe between the null check and the call cannot leave
			// a null delegate.
			var serviceEvent = ServiceEvent;
			if (serviceEvent != null)
			{
				using (new ScopeSentinel(_ScopeChannels.FireServiceStateEvent, true))
					serviceEvent(this, new ServiceEventArgs(serviceState));
			}
		}

		public event EventHandler<BackgroundInspectionCaptureServiceEventArgs> BackgroundInspectionReceived;
		public event EventHandler BackgroundPreviewAborted;
		public event EventHandler BackgroundTeachAborted;

		private void FireEvent_BackgroundInspectionReceived(CapturedInspection capturedInspection)
		{
			EventHandler<BackgroundInspectionCaptureServiceEventArgs> backgroundInspectionReceivedEvent = BackgroundInspectionReceived;
			if (backgroundInspectionReceivedEvent != null)
				backgroundInspectionReceivedEvent(this, new BackgroundInspectionCaptureServiceEventArgs(capturedInspection));
		}

		private void FireEvent_BackgroundPreviewAborted()
		{
			var backgroundPreviewAbortedEvent = BackgroundPreviewAborted;
			if (backgroundPreviewAbortedEvent != null)
				backgroundPreviewAbortedEvent(this, EventArgs.Empty);
		}

		private void FireEvent_BackgroundTeachAborted()
		{
			var backgroundTeachAbortedEvent = BackgroundTeachAborted;
			if (backgroundTeachAbortedEvent != null)
				backgroundTeachAbortedEvent(this, EventArgs.Empty);
		}

		// Inspection Buffering to a pool is disabled. The code has been left for backward compatibility
		// of the Inspections.ParseContentFromPacket() which processes both acquisitionInspection captured on the
		// launch port (BackgroundInspectionService.cs) and apriori inspections taken from an archive stream
		// (CapturedInspectionPool.cs).
		private readonly CapturedInspectionPool _InspectionBufferManager = new CapturedInspectionPool();

		private ServiceChannels _ScopeChannels = Scope.BackgroundInspectionsService;
		private readonly CaptureChannel _CapturePort = new CaptureChannel("Background Inspections",
						ErrorLocationType.PORT_BACKGROUND_INSPECTION_CAPTURE, Scope.BackgroundInspectionsChannel,
						ChannelConstants.CAPTURED_INSPECTION_CHANNEL_TX_BUFFER_SIZE, ChannelConstants.CAPTURED_INSPECTION_CHANNEL_RX_BUFFER_SIZE,
						TRANSMIT_COMPLETION_TIMEOUT_MSEC, RECEIVE_DETECTION_TIMEOUT_MSEC, RECEIVE_COMPLETION_TIMEOUT_MSEC);

		/// <summary>
		/// Static, so these are already set when the instance initializer of _CapturePort reads
		/// them: 10, 5 and 1 ms.
		/// </summary>
		private static readonly Int32 TRANSMIT_COMPLETION_TIMEOUT_MSEC = 10;
		private static readonly Int32 RECEIVE_DETECTION_TIMEOUT_MSEC = 5;
		private static readonly Int32 RECEIVE_COMPLETION_TIMEOUT_MSEC = 1;

		private CapturedInspection _ActiveCapturedInspection = null;
		// Last captured change set index to help assign change set to new captured inspections
		private UInt32 _LastChangeSetIndex = 0;

		public BackgroundInspectionCaptureService()
		{
			// Handlers are attached once for the object's lifetime; no connection is made until
			// StartService.
			_CapturePort.ChannelStatus.SetPreClosed(ServicePortAssignments.BackgroundInspectionChannel);
			_CapturePort.PortStateEvent += OnPortStateEvent;
			_CapturePort.CaptureEvent += OnCaptureEvent;
		}

		public void StartThreads()
		{
			_CapturePort.StartThread();
		}

		public void StopThreads()
		{
			_CapturePort.StopThread();
		}

		/// <summary>
		/// Allowed only from STOPPED or ABORTED. It throws on any other state, on a null sensor, or
		/// while the port is still connected.
		/// </summary>
		public void StartService(Sensor sensor)
		{
			using (new ScopeSentinel(_ScopeChannels.Start, true))
			{
				if (ServiceState != ServiceStateType.SERVICE_ABORTED && ServiceState != ServiceStateType.SERVICE_STOPPED)
				{
					_ScopeChannels.SetStartWhenNotStopped();
					throw new Exception("BackgroundInspectionCaptureService - StartService called when not stopped");
				}

				if (sensor == null)
				{
					_ScopeChannels.SetStartWithNullSensor();
					throw new ArgumentNullException("sensor");
				}

				if (_CapturePort.IsConnected)
					throw new Exception("Attempt to start service when capture port is already connected.");

				_ActiveCapturedInspection = null;
				_LastChangeSetIndex = 0;
				ServiceState = ServiceStateType.SERVICE_STARTING;
				// Connecting is asynchronous; RUNNING is entered only when OnPortStateEvent sees
				// CONNECTED.
				_CapturePort.OpenConnection(sensor.Descriptor.IPAddress.Text, ServicePortAssignments.BackgroundInspectionChannel, ChannelConstants.CONNECT_TIMED_OUT_MSEC);
			}
		}

		public void StopService(Boolean isAborted = false)
		{
			using (new ScopeSentinel(_ScopeChannels.Stop, true))
			{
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

				// Set before closing so events raised by the close fail the state guards in the
				// handlers and are ignored, including the CONNECTION_LOST event that would call StopService
				// again.
				ServiceState = ServiceStateType.SERVICE_SHUTTING_DOWN;

				if (_CapturePort.IsConnected)
					_CapturePort.CloseConnection(blockUntilClosed: true);

				_ActiveCapturedInspection = null;
				// Either final state allows StartService again.
				ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;
				_ScopeChannels.Running.State = false;
			}
		}

		private Boolean _BeginReceivingNextInspectionActive = false; // Reentrance guard.
		/// <summary>
		/// Starts a receive only when running, connected, not already receiving, with no pending
		/// inspection and not reentered. Returns whether the port is now receiving.
		/// </summary>
		private Boolean BeginReceivingNextInspection()
		{
			if (ServiceState != ServiceStateType.SERVICE_RUNNING)
				return false;

			if (!_CapturePort.IsConnected)
				return false;

			if (_CapturePort.IsReceiving)
				return false;

			if (_ActiveCapturedInspection != null)
				return false;

			if (_BeginReceivingNextInspectionActive)
				return false;

			_BeginReceivingNextInspectionActive = true;
			// The ID is fixed at 1 for every inspection and does not identify it.
			_ActiveCapturedInspection = new CapturedInspection(1); // Have to pass in some inspection ID - no real alternative
			_ActiveCapturedInspection.Reset();
			_CapturePort.BeginReceive(_ActiveCapturedInspection.RXBuffer);
			_BeginReceivingNextInspectionActive = false;
			// While _ActiveCapturedInspection stays set, later calls return false; it is cleared
			// only when its buffer comes back or by StartService and StopService.
			return _CapturePort.IsReceiving;
		}

		private void OnPortStateEvent(object sender, ChannelStateEventArgs e)
		{
			// Events outside STARTING and RUNNING are dropped, including those caused by this
			// service's own StopService.
			if (ServiceState != ServiceStateType.SERVICE_STARTING && ServiceState != ServiceStateType.SERVICE_RUNNING) return;			// Normal stopped because aborted.

			if (e.EventType == ChannelStateType.CONNECTED)
			{
				ServiceState = ServiceStateType.SERVICE_RUNNING;
				_ScopeChannels.Running.State = true;
				BeginReceivingNextInspection();
				return;
			}

			// Any close, timeout or communication failure aborts the service.
			if (e.EventType == ChannelStateType.CONNECTION_LOST || e.EventType == ChannelStateType.CONNECTION_ABORTED)
				StopService(isAborted: true);
		}

		private void OnCaptureEvent(object sender, CaptureChannelEventArgs e)
		{
			if (ServiceState != ServiceStateType.SERVICE_STARTING && ServiceState != ServiceStateType.SERVICE_RUNNING) return;			// Normal stopped because aborted.

			// Abort notices carry no inspection. The receive is re-armed directly, without the
			// checks in BeginReceivingNextInspection.
			if (e.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_PREVIEW_ABORTED)
			{
				FireEvent_BackgroundPreviewAborted();

				_BeginReceivingNextInspectionActive = true;
				_ActiveCapturedInspection = new CapturedInspection(1); // Have to pass in some inspection ID - no real alternative
				_ActiveCapturedInspection.Reset();
				_CapturePort.BeginReceive(_ActiveCapturedInspection.RXBuffer);
				_BeginReceivingNextInspectionActive = false;
				return; // No more action.
			}
			
			if (e.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_TEACH_ABORTED)
			{
				FireEvent_BackgroundTeachAborted();

				_BeginReceivingNextInspectionActive = true;
				_ActiveCapturedInspection = new CapturedInspection(1); // Have to pass in some inspection ID - no real alternative
				_ActiveCapturedInspection.Reset();
				_CapturePort.BeginReceive(_ActiveCapturedInspection.RXBuffer);
				_BeginReceivingNextInspectionActive = false;
				return; // No more action.
			}

			// Teach is reported before preview.
			if (e.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_BOTH_TEACH_AND_PREVIEW_ABORTED)
			{
				FireEvent_BackgroundTeachAborted();
				FireEvent_BackgroundPreviewAborted();

				_BeginReceivingNextInspectionActive = true;
				_ActiveCapturedInspection = new CapturedInspection(1); // Have to pass in some inspection ID - no real alternative
				_ActiveCapturedInspection.Reset();
				_CapturePort.BeginReceive(_ActiveCapturedInspection.RXBuffer);
				_BeginReceivingNextInspectionActive = false;
				return; // No more action.
			}

			if (e.ReceiveBuffer != null)
			{
				CapturedInspection capturedInspection = null;
				// The returned buffer must be the one handed to BeginReceive for the pending
				// inspection.
				if (_ActiveCapturedInspection == null)
					throw new InvalidOperationException("A receive buffer was returned before BeginReceive was called.");
				if (_ActiveCapturedInspection.RXBuffer != e.ReceiveBuffer)
					throw new InvalidOperationException("The receive buffer returned was not the one passed to BeginReceive");
		
				// Copy the export header read from the receive buffer.
				_ActiveCapturedInspection.StandardExportHeader.CopyFrom(e.StandardExportHeader);

				// Parse the inspection from the RX buffer.
				_ActiveCapturedInspection.ParseInfoOnly(); // Just the results.

				// Swap to avoid clobbering.
				capturedInspection = _ActiveCapturedInspection;
				// Cleared first because BeginReceivingNextInspection returns early while an
				// inspection is pending. Handlers then get an object the service no longer
				// references.
				_ActiveCapturedInspection = null;

				// Will swap RX buffers again and store the one returned by BeginReceive.
				BeginReceivingNextInspection();

				// Fire received event.
				FireEvent_BackgroundInspectionReceived(capturedInspection);
			}
			else
				throw new Exception("Background inspection captured event args invalid.");
		}

		public UInt32 LastChangeSetIndex
		{
			set { _LastChangeSetIndex = value; }
		}

		public ChannelStatus ChannelStatus
		{
			get { return _CapturePort.ChannelStatus; }
		}

		/// <summary>
		/// Only the service changes its state; the event fires on real changes only.
		/// </summary>
		public ServiceStateType ServiceState
		{
			get { return _ServiceState; }
			private set
			{
				if (_ServiceState != value)
				{
					_ServiceState = value;
					FireServiceEvent(_ServiceState);
				}
			}
		}
	}

	/// <summary>
	/// Carries the received inspection as given; subscribers share that same object.
	/// </summary>
	public class BackgroundInspectionCaptureServiceEventArgs : EventArgs
	{
		private readonly CapturedInspection _CapturedInspection;

		public BackgroundInspectionCaptureServiceEventArgs(CapturedInspection capturedInspection)
		{
			_CapturedInspection = capturedInspection;
		}

		public CapturedInspection CapturedInspection { get { return _CapturedInspection; } }
	}
}
