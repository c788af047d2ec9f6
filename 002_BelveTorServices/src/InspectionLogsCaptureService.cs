using System;
using System.ComponentModel;

using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Services
{
    /// <summary>
    /// Receives stored inspection logs from a sensor over a capture channel, counting expected and
    /// received records and raising NewItem for each one. Start and stop follow the stopped/aborted
    /// -&gt; starting -&gt; running -&gt; shutting down -&gt; stopped/aborted cycle.
    /// </summary>
    public class InspectionLogsCaptureService : INotifyPropertyChanged, IItemSourceProgress<CapturedInspection>
    {
        #region Event Firing - Support for firing events here, to help satisfy interface contracts

        #region Event Handler - PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void FirePropertyChanged(string propertyName)
        {
            // The handler is copied to a local so a subscriber removed on another thread between
            // the null check and the call cannot cause a null reference.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                using (ScopeSentinel sentinel = new ScopeSentinel(_ScopeChannels.FirePropertyChanged, initialState: true))
                {
                    propertyChanged(
                        this,
                        new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        #endregion

        #region Event Handler - ServiceEvent
        public event EventHandler<ServiceEventArgs> ServiceEvent;
        private void FireServiceEvent(ServiceStateType serviceState)
        {
            EventHandler<ServiceEventArgs> serviceStateEvent = ServiceEvent;
            if (serviceStateEvent != null)
            {
                using (ScopeSentinel sentinel = new ScopeSentinel(_ScopeChannels.FireServiceStateEvent, initialState: true))
                {
                    serviceStateEvent(this, new ServiceEventArgs(serviceState));
                }
            }
        }
        #endregion

        #region Event Handler - NewItem
        public event EventHandler<NewItemEventArgs<CapturedInspection>> NewItem;
        /// <summary>
        /// Unlike the other raisers this one opens no scope sentinel, so per-record delivery is not
        /// logged.
        /// </summary>
        private void FireEvent_NewInspectionLog(CapturedInspection capturedInspection)
        {
            EventHandler<NewItemEventArgs<CapturedInspection>> newLogEvent = NewItem;
            if (newLogEvent != null)
            {
                newLogEvent (
                    this, 
                    new NewItemEventArgs<CapturedInspection>(capturedInspection));
            }
        }
        #endregion

        #endregion

        #region Members

        #region const TIMEOUT_MSEC
        /// <summary>
        /// Passed to the channel in its constructor, so changing these takes effect only for newly
        /// built services.
        /// </summary>
        private static readonly int TRANSMIT_COMPLETION_TIMEOUT_MSEC = 5;
        private static readonly int RECEIVE_DETECTION_TIMEOUT_MSEC = 10;
        private static readonly int RECEIVE_COMPLETION_TIMEOUT_MSEC = 1;
        #endregion

        #region ServiceState
        private ServiceStateType _ServiceState;
        #endregion

        #region Scoping
        private readonly ServiceChannels _ScopeChannels = Scope.InspectionLogsService;
        #endregion

        #region Port
        private readonly CaptureChannel _CapturePort =
            new CaptureChannel(
                "Inspection Logs",
                ErrorLocationType.PORT_INSPECTION_LOG_CAPTURE,
                Scope.InspectionLogsChannel,
                ChannelConstants.CAPTURED_INSPECTION_CHANNEL_TX_BUFFER_SIZE,
                ChannelConstants.CAPTURED_INSPECTION_CHANNEL_RX_BUFFER_SIZE,
                TRANSMIT_COMPLETION_TIMEOUT_MSEC,
                RECEIVE_DETECTION_TIMEOUT_MSEC,
                RECEIVE_COMPLETION_TIMEOUT_MSEC);
        #endregion

        #region _CapturedInspection
        CapturedInspection _CapturedInspection;
        #endregion

        #region ExcpectedCount
        int _ExpectedCount;
        public int ExpectedCount
        {
            get 
            { 
                return _ExpectedCount; 
            }
            private set
            {   
                if (_ExpectedCount != value)
                { 
                    _ExpectedCount = value;
                    FirePropertyChanged ("ExpectedCount");
                }
            }
        }
        #endregion

        #region ReceivedCount
        int _ReceivedCount;
        public int ReceivedCount
        {
            get 
            { 
                return _ReceivedCount; 
            }
            private set
            {   
                if (_ReceivedCount != value)
                { 
                    _ReceivedCount = value;
                    FirePropertyChanged ("ReceivedCount");
                }
            }
        }
        #endregion

        #region CaptureState 
        ItemSourceProgressState _CaptureState;
        #endregion

        #endregion

        #region Construction
        public InspectionLogsCaptureService()
        {
            // Marks the channel pre-closed for this port before the handlers are attached, so its
            // status reads closed until StartService opens it.
            _CapturePort.ChannelStatus.SetPreClosed (ServicePortAssignments.InspectionLogChannel);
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
        #endregion

        #region StartService

        public void StartService(Sensor sensor)
        {
            using (ScopeSentinel sentinel = new ScopeSentinel (_ScopeChannels.Start, initialState: true))
            {
                // Only a stopped or aborted service may start; the initial default state is
                // assumed to be one of those.
                if (this.ServiceState != ServiceStateType.SERVICE_ABORTED && this.ServiceState != ServiceStateType.SERVICE_STOPPED)
                {
                    _ScopeChannels.SetStartWhenNotStopped();
                    throw new Exception ("LiveInspectionCaptureService - StartService called when not stopped");
                }

                // A second OpenConnection on a live port is refused, even if the service state
                // says stopped.
                if (_CapturePort.IsConnected)
                {
                    throw new Exception ("Attempt to start service when port already connected");
                }

                // initialize the counts
                this.ExpectedCount = 0;
                // Counts are reset before the state changes, so listeners that see
                // SERVICE_STARTING never see counts from the previous run.
                this.ReceivedCount = 0;

                // These two lines SHOULD be atomic, and not catchable by isCapturingLog property
                // Cannot call isCapturingLog property here, as that would generate another scoped measurement still open
                _CapturedInspection = new CapturedInspection (0);
                // The buffer must exist before OpenConnection, because the CONNECTED handler
                // immediately passes its RXBuffer to BeginReceive.
                this.ServiceState = ServiceStateType.SERVICE_STARTING;

                // open connection
                _CapturePort.OpenConnection(sensor.Descriptor.IPAddress.Text, ServicePortAssignments.InspectionLogChannel, ChannelConstants.CONNECT_TIMED_OUT_MSEC);
            }
        }
        #endregion

        #region StopService

        public void StopService(bool isAborted = false)
        {
            using (ScopeSentinel sentinel = new ScopeSentinel (_ScopeChannels.Stop, initialState: true))
            {
                // Covers every state other than starting or running, including shutting down, so
                // the shutting-down branch below never runs; re-entry from the port's closed event
                // during CloseConnection ends here.
                if (this.ServiceState != ServiceStateType.SERVICE_STARTING && this.ServiceState != ServiceStateType.SERVICE_RUNNING)
                {
                    _ScopeChannels.SetStopWhenNotRunning();
                    return;
                }
                // Make sure we are not already shutting down ourselves
                else if (this.ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN)
                {
                    _ScopeChannels.SetStopWhenAlreadyStopping();
                    return;
                }

                // Set the service state (will cause various aspects of the UI to kill transfers, etc.)
                ServiceState = ServiceStateType.SERVICE_SHUTTING_DOWN;

                // close our connection - this should cause a Failed event to be thrown on the Port
                if (_CapturePort.IsConnected) 
                {
                    // true to cause Receive in progress (suspended) to throw exception.
                    _CapturePort.CloseConnection(blockUntilClosed: true);
                }

                // Reset the captured session now that it is over
                _CapturedInspection = null;

                // set the progress to idle
                CaptureState = ItemSourceProgressState.IDLE;

                // Update the service state
                this.ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;

                // Aborted is pulsed only for aborts; Running is cleared in both cases.
                if (isAborted)
                {
                    _ScopeChannels.Aborted.PulseHigh(1);
                }
                _ScopeChannels.Running.State = false;
            }
        }
        #endregion

        #region OnPortStateEvent

        /// <summary>
        /// Open starts the first receive; failed, closed or timed-out connects stop the service as
        /// aborted, whatever the cause.
        /// </summary>
        public void OnPortStateEvent(object sender, ChannelStateEventArgs e)
        {
            // Late port events after a stop are ignored, which also keeps the StopService call
            // below from running twice.
            if (this.ServiceState != ServiceStateType.SERVICE_STARTING && this.ServiceState != ServiceStateType.SERVICE_RUNNING)
            {
                // The fact that we cannot be remotely stopped, and that as a singleton
                // NOT made by the API sub-library, this can never be called If we 
                // aren't started here is really an error scenario I think
                return;
            }
            
            // if port open, kickoff command service, else...
            if (e.EventType == ChannelStateType.CONNECTED)
            {
                // Running is set before BeginReceive so a capture event raised at once passes the
                // state check in OnCaptureEvent.
                ServiceState = ServiceStateType.SERVICE_RUNNING;
                _ScopeChannels.Running.State = true;

                // kickoff port for 1st data
                _CapturePort.BeginReceive(_CapturedInspection.RXBuffer);
            }
            else if (e.EventType == ChannelStateType.CONNECTION_ABORTED||e.EventType == ChannelStateType.CONNECTION_LOST||e.EventType == ChannelStateType.CONNECTING_FAILED)
            {
                // shutdown this service now...
                StopService(isAborted: true);
            }
        }
        #endregion

        #region OnCaptureEvent

        /// <summary>
        /// Handles one received frame, then always queues a fresh buffer for the next one, whatever
        /// the payload type.
        /// </summary>
        public void OnCaptureEvent(object sender, CaptureChannelEventArgs e)
        {
            if (this.ServiceState != ServiceStateType.SERVICE_STARTING && this.ServiceState != ServiceStateType.SERVICE_RUNNING)
            {
                // The fact that we cannot be remotely stopped, and that as a singleton
                // NOT made by the API sub-library, this can never be called If we 
                // aren't started here is really an error scenario I think
                return;
            }

            //prepare ready for next 
            if (e.StandardExportHeader.PayloadType==StandardExportHeader.PAYLOAD_TYPE_PUBLISH_LOG_INSTANCE)
            {
                // handle and update counts here, initializing the count state if necessary
                if (CaptureState == ItemSourceProgressState.IDLE || 
                    CaptureState == ItemSourceProgressState.FINISHED || 
                    CaptureState == ItemSourceProgressState.ABORTED )
                {
                    // PayloadInstance counts down to zero on the last record, so the first frame
                    // gives the total: instance 4 means 5 records (4, 3, 2, 1, 0). Convert.ToInt32
                    // throws on overflow if the value exceeds int range.
                    this.ExpectedCount = Convert.ToInt32 (e.StandardExportHeader.PayloadInstance + 1);
                    this.ReceivedCount = 1;    
                    this.CaptureState = ItemSourceProgressState.RECEIVING;
                }
                else
                {
                    // Later frames only add to the count; ExpectedCount is not checked against
                    // PayloadInstance again.
                    this.ReceivedCount++;
                }

                // A null indicates a bug
                if (_CapturedInspection == null)
                {
                    // This check comes after the counts are updated, so a failing frame has
                    // already been counted.
                    throw new InvalidOperationException("A receive buffer was returned before BeginReceive was called.");
                }

                /// Check that we have the expact instance we were expecting to receive - otherwise fail
                if (_CapturedInspection.RXBuffer != e.ReceiveBuffer)
                {
                    // Reference comparison: the event must return the exact buffer object that was
                    // handed to BeginReceive.
                    throw new InvalidOperationException("The receive buffer returned was not the one passed to BeginReceive");
                }

                // The header is copied into the captured inspection, which is then passed on; the
                // new buffer made below is a separate object, so subscribers may keep this one.
                _CapturedInspection.StandardExportHeader.CopyFrom (e.StandardExportHeader);
                FireEvent_NewInspectionLog (_CapturedInspection);

                // The last record, instance 0 or below, ends the run; the next instance frame
                // starts a new count.
                if (e.StandardExportHeader.PayloadInstance <= 0)
                {
                    this.CaptureState = ItemSourceProgressState.FINISHED;
                }
            }
            else if (e.StandardExportHeader.PayloadType==StandardExportHeader.PAYLOAD_TYPE_PUBLISH_LOG_ABORTED)
            {
                // Status update frame, queued up by the producer while we are all receiving
                // data correctly - consume it and set the status as aborted
                this.CaptureState = ItemSourceProgressState.ABORTED;
            }
            else
            {
                // This must be a payload type that is not yet implement - just skip it and re-queue
            }

            // now queue up another receive operation
            _CapturedInspection = new CapturedInspection (0);
            // If a handler above throws, this is skipped and no further receive is queued.
            _CapturePort.BeginReceive(_CapturedInspection.RXBuffer);
        }
        #endregion

        #region ChannelStatus( Exposure to Users of Capture Port)

        public ChannelStatus ChannelStatus
        {
            get
            {
                return _CapturePort.ChannelStatus;
            }
        }

        #endregion

        #region ServiceState
        public ServiceStateType ServiceState
        {
            get
            {
                return _ServiceState;
            }
            private set
            {
                if (_ServiceState != value)
                {
                    _ServiceState = value;
                    FireServiceEvent (_ServiceState);
                }
            }
        }
        #endregion

        #region CaptureState

        public ItemSourceProgressState CaptureState
        {
            get
            {
                return _CaptureState;
            }
            private set
            {
                if (_CaptureState != value)
                {
                    _CaptureState = value;
                    FirePropertyChanged ("CaptureState");
                }
            }
        }
        #endregion

        #region Abort/AbortSupported

        /// <summary>
        /// Explicit implementation; callers must check AbortSupported, which is always false,
        /// before calling Abort.
        /// </summary>
        void IItemSourceProgress<CapturedInspection>.Abort()
        {
            throw new NotImplementedException ("Abort not yet implemented");
        }

        bool IItemSourceProgress<CapturedInspection>.AbortSupported()
        {
            return false;
        }

        #endregion
    }
}
