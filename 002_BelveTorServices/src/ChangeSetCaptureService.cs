using System;
using BelveTor.Model;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Services
{
    //    There is no need to create change sets directly when acquiring outputs from LINERUN.
    //    Change sets automatically flow from LINERUN. The BelveTorServices is synchronized to
    //    LINERUN thereby receiving change sets. Each change set reports the sequence number of
    //    payload inputs when the change set captures device settings changes. For example when
    //    the outputs being captured require trigger_mode or source_mode then LINERUN constructs
    //    such a change set. Likewise inspection definitions changes and inspection inputs such
    //    as source_locations or inspection regions also create change set payloads

    //    payload instance constraints...
    //    1. All CAPTURE services are to use only the latest device settings inputs received.
    //                     they use the change sets that report the current payload_sequence_number
    //    2. All TEACH services likewise must use only the latest inspection inputs.
    //    For device settings change and inspection inputs, lesser payload instances are out dated
    //    and must be avoided.

    //    The device settings change sets and the inspection input change sets work independently
    //    but the inspection defintion change sets leave the runtime state indeterminate requiring
    //    a stop of LINERUN with a restart using either device settings or inspection inputs change
    //    sets to set a new runtime state. Reconstruction and teaching are two activities where the
    //    runtime state is indeterminate requiring stopping of LINERUN as well as halting the broadcast
    //    of change sets until reconstruction or teaching can complete. Then restart LINERUN and all
    //    services involved in teaching and synchronize to a new device settings or inspection inputs
    //    change set to reset the runtime state prior to resuming connections and change set processing.

    //    CaptureService and EvaluationService are responsible for one and only one change set type
    //    each. For CaptureService it is DS_CHANGE_SET. For EvaluationService it is
    //    PAYLOAD_TYPE_INSP_INPUTS_CHANGE_SET. There are no other recipients.

    //    Only the TeachService is equipped to handle definition updates.

    //    The fourth payload type combines definitions with inputs however the processing of
    //    that request does not proceed until after LINERUN has restarted and the input service
    //    has yielded the runtime state. Prior to restart the TeachService sets the flag

    public class ChangeSetCaptureService : IService
    {
        public event EventHandler<ServiceEventArgs> ServiceEvent;

        #region Service State Transitions
        /// <summary>
        /// Subscribers are invoked inside a scope sentinel so the state event can be traced on the
        /// scope channels.
        /// </summary>
        private void FireServiceEvent(ServiceStateType serviceState)
        {
            // Copying the delegate first keeps an unsubscribe from another thread from nulling it
            // between the check and the call; the same pattern is used by the change set events
            // below.
            var receiver = ServiceEvent;
            if (receiver != null)
            {
                using (new ScopeSentinel(_ScopeChannels.FireServiceStateEvent, true))
                {
                    receiver(this, new ServiceEventArgs(serviceState));
                }
            }
        }
        #endregion
        #region New Change Set Events

        public event EventHandler<ChangeSetCaptureServiceEventArgs> NewDeviceSettingsReceived;

        private void FireEvent_NewDeviceSettingsReceived(ChangeSet changeSet)
        {
            var receiver = NewDeviceSettingsReceived;
            if (receiver != null)
            {
                receiver(this, new ChangeSetCaptureServiceEventArgs(changeSet));
            }
        }

        public event EventHandler<ChangeSetCaptureServiceEventArgs> NewInspectionDefinitionReceived;

        private void FireEvent_NewInspectionDefinitionReceived(ChangeSet changeSet)
        {
            var receiver = NewInspectionDefinitionReceived;
            if (receiver != null)
            {
                receiver(this, new ChangeSetCaptureServiceEventArgs(changeSet));
            }
        }

        public event EventHandler<ChangeSetCaptureServiceEventArgs> NewInspectionInputsReceived;

        private void FireEvent_NewInspectionInputsReceived(ChangeSet changeSet)
        {
            var receiver = NewInspectionInputsReceived;
            if (receiver != null)
            {
                receiver(this, new ChangeSetCaptureServiceEventArgs(changeSet));
            }
        }
        #endregion
        #region Fields and Constants
        private ServiceStateType _ServiceState;
        private readonly ServiceChannels _ScopeChannels = Scope.SynchService;
        private readonly SynchronizationChannel _SynchronizationPort = new SynchronizationChannel("Change Sets", Scope.SynchChannel);
        private readonly object _ReceiveLock = new object();
        #endregion
        #region Constructor
        public ChangeSetCaptureService()
        {
            // The channel status is marked pre closed for the change set port before any events
            // are attached or a connection opened.
            _SynchronizationPort.ChannelStatus.SetPreClosed(ServicePortAssignments.ChangeSetSynchChannel);
            _SynchronizationPort.PortStateEvent += new EventHandler<ChannelStateEventArgs>(OnPortStateEvent);
            _SynchronizationPort.CaptureEvent += new EventHandler<SynchronizationChannelEventArgs>(OnCaptureEvent);
        }
        #endregion
        #region Start and Stop Threads

        public void StartThreads()
        {
            _SynchronizationPort.StartThread();
        }

        public void StopThreads()
        {
            _SynchronizationPort.StopThread();
        }
        #endregion
        #region Start Service and Stop Service

        public void StartService(Sensor sensor)
        {
            using (new ScopeSentinel(_ScopeChannels.Start, true))
            {
                // Only a stopped or aborted service may be started again; any other state is
                // reported on the scope channel before throwing.
                if (ServiceState != ServiceStateType.SERVICE_ABORTED && ServiceState != ServiceStateType.SERVICE_STOPPED)
                {
                    _ScopeChannels.SetStartWhenNotStopped();
                    throw new Exception("ChangeSetCaptureService - StartService called when not stopped");
                }

                if (sensor == null)
                {
                    _ScopeChannels.SetStartWithNullSensor();
                    throw new ArgumentNullException("sensor");
                }

                ServiceState = ServiceStateType.SERVICE_STARTING;
                // Resetting to zero on every start lets the first change set of any positive
                // instance through until a caller sets a new active number.
                _ActiveSequenceNumber = 0; // latest change sets, avoid out of order inspection inputs and device settings
                // The service stays in SERVICE_STARTING until the port reports CONNECTED,
                // which moves it to running in OnPortStateEvent.
                _SynchronizationPort.OpenConnection(sensor.Descriptor.IPAddress.Text, ServicePortAssignments.ChangeSetSynchChannel, ChannelConstants.CONNECT_TIMED_OUT_MSEC);
            }
        }

        public void StopService(bool isAborted = false)
        {
            using (new ScopeSentinel(_ScopeChannels.Stop, true))
            {
                if (ServiceState == ServiceStateType.SERVICE_STARTING || ServiceState == ServiceStateType.SERVICE_RUNNING)
                {
                    // Only reached when the state is starting or running, so this branch cannot be
                    // taken as written.
                    if (ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN)
                    {
                        _ScopeChannels.SetStopWhenAlreadyStopping();
                    }
                    else
                    {
                        ServiceState = ServiceStateType.SERVICE_SHUTTING_DOWN;
                        if (_SynchronizationPort.IsConnected) _SynchronizationPort.CloseConnection(true);
                        // Clearing the flag after closing keeps any port event that arrives later
                        // from starting another receive; the service must be restarted, which
                        // reopens the connection.
                        _ReceiveData = false; // prevents resynchronize logic inside OnPortStateEvent() processing
                        ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;
                        if (isAborted) _ScopeChannels.Aborted.PulseHigh(1);
                        _ScopeChannels.Running.State = false;
                    }
                }
                else
                {
                    _ScopeChannels.SetStopWhenNotRunning();
                }
            }
        }
        #endregion
        #region Receive Data Flag - Resynchronize if SynchronizationChannel is not doing anything

        private bool _ReceiveData;
        public bool ReceiveData
        {
            set
            {
                // Setting the same value twice does nothing, so repeated true assignments cannot
                // start a second receive.
                if (value != _ReceiveData)
                {
                    _ReceiveData = value;
                    // Turning the flag on while running restarts the receive loop that
                    // OnCaptureEvent stops when the flag is false.
                    lock (_ReceiveLock)
                    {
                        if (_ReceiveData && ServiceState == ServiceStateType.SERVICE_RUNNING && !_SynchronizationPort.IsReceiving)
                        {
                            BeginReceivingNextChangeSet();
                        }
                    }
                }
            }
        }
        #endregion
        #region Receiving change set loop starts here and in OnCaptureEvent()

        private void BeginReceivingNextChangeSet()
        {
            // 1. in case changeSet refers to static field in class rather than create a new one here
            // 2. protect field to be local using only Receive() method

            var changeSet = new ChangeSet();
            changeSet.Reset();

            // Returning silently here lets callers invoke this from any state; only a running,
            // connected port starts a receive.
            if (ServiceState != ServiceStateType.SERVICE_RUNNING)
            {
                return; // silent!!!
            }
            if (!_SynchronizationPort.IsConnected)
            {
                return; // silent!!!
            }
            // A second receive while one is pending would break the one at a time rule kept by
            // OnCaptureEvent, so it throws instead of returning quietly.
            if (_SynchronizationPort.IsReceiving) // no way this should happen
            {
                throw new Exception("Attempt to receiving another change set while already receiving");
            }

            _SynchronizationPort.BeginReceiveChangeSet(changeSet);
        }
        #endregion
        #region OnStateEvent that looks for Close and Resynch

        private void OnPortStateEvent(object sender, ChannelStateEventArgs e)
        {
            // 1.    When this event is Connected then we can start 1 and only 1 receipt based on _ReceiveData
            // 2.    When this event is CONNECTION_LOST or CONNECTION_ABORTED then StopService() due to error on port

            if (e.EventType == ChannelStateType.CONNECTED)
            {
                // Entering running before the receive check is required, because
                // BeginReceivingNextChangeSet returns without work unless the state is already
                // running.
                ServiceState = ServiceStateType.SERVICE_RUNNING;
                _ScopeChannels.Running.State = true; ;

                lock (_ReceiveLock)
                {
                    if (_ReceiveData && !_SynchronizationPort.IsReceiving)
                    {
                        BeginReceivingNextChangeSet();
                    }
                }
            }
            else if (e.EventType == ChannelStateType.CONNECTION_ABORTED ||
                     e.EventType == ChannelStateType.CONNECTION_LOST)
            {
                // A dropped, silent or closed peer aborts the service; reconnecting needs a new
                // StartService call.
                StopService(isAborted: true);
            }
        }
        #endregion
        #region OnCaptureEvent looks for received change set (network has no meaning here)

        private void OnCaptureEvent(object sender, SynchronizationChannelEventArgs e)
        {
            // 1. inspection input change sets could be out of order

            if (e.ReceivedChangeSet != null) // just completed recovery of an entire change set
            {
                var discardOutOfOrderChangeSet = false;

                // Each change set reports the sequence number of payload inputs when the change set captures device
                // settings changes. For example when the outputs being captured require trigger_mode or source_mode
                // then LINERUN constructs such a change set. Likewise inspection definitions changes and inspection
                // inputs such as source_locations or inspection regions also create change set payloads.

                if (e.ReceivedChangeSet.StandardExportHeader.PayloadInstance > 0) // zero means don't care state
                {
                    // A payload instance equal to the active number is kept, so a resend of the
                    // current sequence still gets through. Example: with _ActiveSequenceNumber 7,
                    // instance 7 or 9 is delivered and instance 5 is dropped.
                    if (e.ReceivedChangeSet.StandardExportHeader.PayloadInstance >= _ActiveSequenceNumber)
                    {
                        discardOutOfOrderChangeSet = false; // consistent with, align expected processing by just setting it here too
                    }
                    else // candidate for discarding
                    {
                        discardOutOfOrderChangeSet = true;
                    }
                }
                else
                {
                    discardOutOfOrderChangeSet = false; // explicity define processing for this dont' care state
                }

                if (e.ReceivedChangeSet.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_DS_CHANGE_SET)
                {
                    if (discardOutOfOrderChangeSet == false)
                    {
                        FireEvent_NewDeviceSettingsReceived(e.ReceivedChangeSet);
                    }
                    else
                    {
                        _TotalDroppedChangeSets = _TotalDroppedChangeSets + 1;
                    } // drop it and go get the next change set that will surely be a newer sequence number
                }
                else if (e.ReceivedChangeSet.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_DEF_CHANGE_SET)
                {
                    // Definition change sets are raised without regard to the discard flag, so an
                    // older definition still reaches subscribers.
                    FireEvent_NewInspectionDefinitionReceived(e.ReceivedChangeSet);
                }
                else if (e.ReceivedChangeSet.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_TEACH_CHANGE_SET)
                {
                    // Teach change sets are also raised without the discard check and go out
                    // through the inspection inputs event, not a separate one.
                    FireEvent_NewInspectionInputsReceived(e.ReceivedChangeSet);
                }
                else if (e.ReceivedChangeSet.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_INSP_INPUTS_CHANGE_SET)
                {
                    if (discardOutOfOrderChangeSet == false)
                    {
                        FireEvent_NewInspectionInputsReceived(e.ReceivedChangeSet);
                    }
                    else
                    {
                        _TotalDroppedChangeSets = _TotalDroppedChangeSets + 1;
                    } // drop it and go get the next change set that will surely be a newer sequence number
                }
                else
                {
                    // Any payload type not listed above aborts the service. ServiceState then
                    // leaves SERVICE_RUNNING, so the receive restart at the end of this handler is
                    // skipped.
                    StopService(isAborted: true);
                }
            }

            // The next receive is started only after the current change set has been fully
            // handled, so at most one receive is ever outstanding. An abort above, or a cleared
            // receive flag, ends the loop here.
            lock (_ReceiveLock)
            {
                if (_ReceiveData && ServiceState == ServiceStateType.SERVICE_RUNNING && !_SynchronizationPort.IsReceiving)
                {
                    BeginReceivingNextChangeSet();
                }
            }
        }
        #endregion
        #region Active Sequence Number - Discard Old Inspection Inputs and Device Setting Change Sets

        private uint _ActiveSequenceNumber;
        public UInt32  ActiveSequenceNumber
        {
            // Write only; the value is compared against each incoming payload instance to decide
            // which device settings and inspection inputs are discarded.
            set { _ActiveSequenceNumber = value; }
        }
        /// <summary>
        /// Static, so this drop count is shared by every instance of this service and is never
        /// reset by StartService.
        /// </summary>
        private static int _TotalDroppedChangeSets;
        #endregion
        #region ChannelStatus holds port state and error state

        public ChannelStatus ChannelStatus
        {
            get { return _SynchronizationPort.ChannelStatus; }
        }
        #endregion
        #region ServiceState holds state of its home grown automaton, fires automaton event

        public ServiceStateType ServiceState
        {
            get { return _ServiceState; }
            private set
            {
                // Events fire only on a real change, so assigning the current state again raises
                // nothing.
                if (_ServiceState != value)
                {
                    _ServiceState = value;
                    FireServiceEvent(_ServiceState);
                }
            }
        }
        #endregion
    }
}
