/*
 * Receives live inspections from a sensor over a capture channel into a pool of three buffers,
 * hands the newest complete one to a processing consumer, and sends release requests back for
 * buffers it no longer needs. StartService opens the connection, the CONNECTED event moves the
 * service to running and starts the first receive, and each capture event marks its buffer
 * received and then starts the next release and receive. The consumer calls
 * GetNextPendingInspectionBuffer to swap the buffer it finished for the newest one, and the
 * IFrameLocker methods freeze or unfreeze that locked buffer. All service and pool state is
 * changed under _MainLock, and channel events are handled on thread-pool tasks.
 */
using System;
using System.Threading.Tasks;
using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.Values;

namespace BelveTor.Services
{
    public class LiveInspectionCaptureService : IService, IFrameLocker
    {
        /// <summary>
        /// Millisecond timeouts passed to the capture channel's constructor.
        /// </summary>
        private static readonly int TRANSMIT_COMPLETION_TIMEOUT_MSEC = 5;
        private static readonly int RECEIVE_DETECTION_TIMEOUT_MSEC = 10;
        private static readonly int RECEIVE_COMPLETION_TIMEOUT_MSEC = 2;

        private readonly ServiceChannels _ScopeChannels = Scope.RemoteGUIService;
        /// <summary>
        /// Holds three buffers; it lets only one be RECEIVING and only one be RELEASING at a time.
        /// </summary>
        private readonly CapturedInspectionPool _InspectionBufferManager = new CapturedInspectionPool();
        private readonly CaptureChannel _CapturePort = new CaptureChannel("Live Inspections", ErrorLocationType.PORT_LIVE_INSPECTION_CAPTURE, Scope.RemoteGUIChannel, ChannelConstants.CAPTURED_INSPECTION_CHANNEL_TX_BUFFER_SIZE, ChannelConstants.CAPTURED_INSPECTION_CHANNEL_RX_BUFFER_SIZE, TRANSMIT_COMPLETION_TIMEOUT_MSEC, RECEIVE_DETECTION_TIMEOUT_MSEC, RECEIVE_COMPLETION_TIMEOUT_MSEC);

        private object _MainLock = new object();

        private ServiceStateType _ServiceState;
        /// <summary>
        /// Buffer currently handed to the capture port for receiving; null when no receive is
        /// outstanding, which is the only case in which a new receive is started.
        /// </summary>
        private CapturedInspection _CapturedInspection;
        /// <summary>
        /// Frame number of the buffer whose release request was sent and is awaiting the
        /// released-frame event; 0 means no release is pending.
        /// </summary>
        private uint _PendingReleaseFrameNumber = 0;

        public LiveInspectionCaptureService()
        {
            _CapturePort.ChannelStatus.SetPreClosed(ServicePortAssignments.LiveInspectionChannel);

            // Each handler moves its work to a thread-pool task and takes _MainLock there.
            _CapturePort.PortStateEvent += OnPortStateEvent;
            _CapturePort.CaptureEvent += OnCaptureEvent;
            _CapturePort.ReleasedFrameEvent += OnCapturePortReleasedFrameEvent;
        }

        public void StartThreads()
        {
            _CapturePort.StartThread();
        }

        public void StopThreads()
        {
            _CapturePort.StopThread();
        }

        public void StartService(Sensor sensor)
        {
            lock (_MainLock)
            {
                using (new ScopeSentinel(_ScopeChannels.Start, true))
                {
                    if (ServiceState != ServiceStateType.SERVICE_ABORTED && ServiceState != ServiceStateType.SERVICE_STOPPED)
                    {
                        _ScopeChannels.SetStartWhenNotStopped();
                        throw new Exception("LiveInspectionCaptureService - StartService called when not stopped");
                    }

                    if (sensor == null)
                    {
                        _ScopeChannels.SetStartWithNullDescriptor();
                        throw new ArgumentNullException("sensor");
                    }

                    if (_CapturePort.IsConnected)
                    {
                        throw new Exception("Attempt to start service when capture port is already connected.");
                    }

                    // Restarts from an empty pool with its last-locked, last-received and
                    // change-set counters at zero.
                    _InspectionBufferManager.ResetAllEntries();
                    _PendingReleaseFrameNumber = 0;
                    // Must be STARTING before the connection opens, because the port-state handler
                    // drops any event unless the state is STARTING or RUNNING.
                    ServiceState = ServiceStateType.SERVICE_STARTING;
                    _CapturePort.OpenConnection(sensor.Descriptor.IPAddress.Text, ServicePortAssignments.LiveInspectionChannel, ChannelConstants.CONNECT_TIMED_OUT_MSEC);
                }
            }
        }

        public void StopService(bool isAborted = false)
        {
            lock (_MainLock)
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

                    // Set before closing, so a CONNECTION_LOST caused by this close is ignored by
                    // the port-state handler and capture and release events are ignored too.
                    ServiceState = ServiceStateType.SERVICE_SHUTTING_DOWN;
                    if (_CapturePort.IsConnected)
                    {
                        _CapturePort.CloseConnection(true);
                    }

                    _InspectionBufferManager.ResetAllEntries();
                    _PendingReleaseFrameNumber = 0;
                    // Forgets the outstanding receive buffer; the pool reset has already returned
                    // every entry to AVAILABLE.
                    _CapturedInspection = null;
                    ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;
                    _ScopeChannels.Running.State = false;
                }
            }
        }

        #region Events

        #region Downward Event Handlers

        private void OnPortStateEvent(object sender, ChannelStateEventArgs e)
        {
            Task.Run(() =>
            {
                lock (_MainLock)
                {
                    if (ServiceState != ServiceStateType.SERVICE_STARTING && ServiceState != ServiceStateType.SERVICE_RUNNING)
                    {
                        return;
                    }

                    if (e.EventType == ChannelStateType.CONNECTED)
                    {
                        ServiceState = ServiceStateType.SERVICE_RUNNING;
                        _ScopeChannels.Running.State = true;
                        BeginReceivingNextInspectionLocked();
                    }
                    else if (e.EventType == ChannelStateType.CONNECTION_LOST || e.EventType == ChannelStateType.CONNECTION_ABORTED)
                    {
                        // Runs while this task holds _MainLock; StopService locks it again on the
                        // same thread, which the monitor allows.
                        StopService(true);
                    }
                }
            });
        }

        private void OnCaptureEvent(object sender, CaptureChannelEventArgs e)
        {
            Task.Run(() =>
            {
                try
                {
                lock (_MainLock)
                {
                    if (ServiceState != ServiceStateType.SERVICE_RUNNING)
                    {
                        return;
                    }

                    if (e.ReceiveBuffer == null)
                    {
                        throw new Exception("Capture Port returned invalid receive buffer");
                    }

                    if (_CapturedInspection == null)
                    {
                        throw new InvalidOperationException(
                            "A receive buffer was returned before BeginReceive was called.");
                    }

                    // The port must hand back the same buffer object it was given in BeginReceive.
                    if (_CapturedInspection.RXBuffer != e.ReceiveBuffer)
                    {
                        throw new InvalidOperationException(
                            "The receive buffer returned was not the one passed to BeginReceive");
                    }

                    // The header is copied in first because SetInspectionReceived reads its
                    // PayloadInstance as the last received frame number.
                    _CapturedInspection.StandardExportHeader.CopyFrom(e.StandardExportHeader);
                    _CapturedInspection.ParseInfoOnly();

                    // The pool marks the entry RECEIVED, or UNLOCKED when its ChangeSetIndex is
                    // older than LastChangeSetIndex, and then demotes older received entries to
                    // UNLOCKED.
                    if (_InspectionBufferManager.SetInspectionReceived(_CapturedInspection) == false)
                    {
                        throw new Exception("Specified release entry was not found in the pool");
                    }

                    // Cleared so BeginReceivingNextInspectionLocked will take a fresh buffer.
                    _CapturedInspection = null;

                    // Sends a release for any entry the pool has just marked UNLOCKED, then starts
                    // the next receive if a buffer is AVAILABLE.
                    ReleaseUnwantedFrameLocked();
                    BeginReceivingNextInspectionLocked();
                }
                }
                catch (Exception)
                {
                    // Any failure above, including the pool's own exceptions, aborts the service;
                    // StopService takes _MainLock itself since the lock was already left.
                    StopService(true);
                    return;
                }

                // Only reached after a successful receive, and after _MainLock is released.
                FireEvent_NewCapturedInspectionReceived();
            });
        }

        private void OnCapturePortReleasedFrameEvent(object sender, ReleasedFrameEventArgs e)
        {
            Task.Run(() =>
            {
                lock (_MainLock)
                {
                    // May be received after service is stopped
                    if (_ServiceState != ServiceStateType.SERVICE_RUNNING)
                    {
                        return;
                    }

                    // Only one release is outstanding at a time, so the released frame must be the
                    // pending one.
                    if (_PendingReleaseFrameNumber != e.ReleasedFrameNumber)
                    {
                        throw new Exception("OnCapturePortReleasedFrameEvent - Release frame number mismatch.");
                    }

                    // The entry returns to AVAILABLE, so a receive that had no free buffer can now
                    // start, and with the pending number at 0 another UNLOCKED entry can be
                    // released.
                    _InspectionBufferManager.SetInspectionReleaseCompleted(_PendingReleaseFrameNumber);
                    _PendingReleaseFrameNumber = 0;
                    ReleaseUnwantedFrameLocked();
                    BeginReceivingNextInspectionLocked();
                }
            });
        }

        #endregion Downward Event Handlers

        #region Upward Events

        private void FireEvent_NewCapturedInspectionReceived()
        {
            // Copying the delegate first keeps a subscriber removed after the null check from
            // causing a null call.
            var capturedInspectionReceived = NewCapturedInspectionReceived;
            if (capturedInspectionReceived != null)
            {
                capturedInspectionReceived(this, EventArgs.Empty);
            }
        }

        private void FireEvent_CapturedInspectionFrozenForPreview()
        {
            var capturedInspectionFrozenForPreview = CapturedInspectionFrozenForPreview;
            if (capturedInspectionFrozenForPreview != null)
            {
                capturedInspectionFrozenForPreview(this, EventArgs.Empty);
            }
        }

        private void FireEvent_CapturedInspectionFrozenForTeach()
        {
            var capturedInspectionFrozenForTeach = CapturedInspectionFrozenForTeach;
            if (capturedInspectionFrozenForTeach != null)
            {
                capturedInspectionFrozenForTeach(this, EventArgs.Empty);
            }
        }

        public event EventHandler<ServiceEventArgs> ServiceEvent;

        public event EventHandler NewCapturedInspectionReceived;

        public event EventHandler CapturedInspectionFrozenForPreview;
        public event EventHandler CapturedInspectionFrozenForTeach;


        private void FireServiceEvent(ServiceStateType serviceState)
        {
            var serviceEvent = ServiceEvent;
            if (serviceEvent != null)
            {
                using (new ScopeSentinel(_ScopeChannels.FireServiceStateEvent, true))
                {
                    serviceEvent(this, new ServiceEventArgs(serviceState));
                }
            }
        }

        #endregion Upward Events

        #endregion Events

        /// <summary>
        /// The caller passes back the buffer it finished, or null the first time; the pool unlocks
        /// it and locks the RECEIVED entry with the highest PayloadInstance above the last locked
        /// one whose change set is current. For example, with RECEIVED frames 7 and 9 and last
        /// locked 6, frame 9 is locked and frame 7 becomes UNLOCKED. Returns null when the returned
        /// buffer is FROZEN or nothing newer exists, and throws when the returned buffer is unknown
        /// or the new one fails to parse.
        /// </summary>
        public CapturedInspection GetNextPendingInspectionBuffer(CapturedInspection processedInspectionBuffer, ref bool inputsChanged)
        {
            lock (_MainLock)
            {
                if (ServiceState != ServiceStateType.SERVICE_RUNNING)
                {
                    return null;
                }

                inputsChanged = false;
                CapturedInspection newLiveInspection = _InspectionBufferManager.TakeReceivedInspection(processedInspectionBuffer, ref inputsChanged);

                // The buffer just given back is now UNLOCKED and can be released.
                ReleaseUnwantedFrameLocked();
                BeginReceivingNextInspectionLocked();
                return newLiveInspection;
            }
        }

        #region IFrameLocker implementation

        /// <summary>
        /// Freezes the buffer the consumer holds so newer frames are not locked until it is
        /// unfrozen. A second call while frozen succeeds again with the same frame.
        /// lockedFrameNumber receives the inspection's FrameNumber, not the header's
        /// PayloadInstance.
        /// </summary>
        public bool FreezeLockedFrame(FrameLockType frameLockType, ref uint lockedFrameNumber)
        {
            lock (_MainLock)
            {
                lockedFrameNumber = 0;
                if (ServiceState != ServiceStateType.SERVICE_RUNNING)
                {
                    return false;
                }

                if (frameLockType == FrameLockType.NONE)
                {
                    return false;
                }

                bool hasFrozen = _InspectionBufferManager.FreezeLockedEntry(ref lockedFrameNumber);
                if (hasFrozen == false)
                {
                    return false;
                }
            }

            // Raised after _MainLock is released; lock types other than the two previews raise no
            // event.
            if (frameLockType == FrameLockType.BACKGROUND_PREVIEW)
            {
                FireEvent_CapturedInspectionFrozenForPreview();
            }
            else if (frameLockType == FrameLockType.BACKGROUND_TEACH)
            {
                FireEvent_CapturedInspectionFrozenForTeach();
            }

            return true;
        }

        public bool UnFreezeLockedFrame()
        {
            lock (_MainLock)
            {
                if (ServiceState != ServiceStateType.SERVICE_RUNNING)
                {
                    return false;
                }

                return _InspectionBufferManager.UnFreezeLockedEntry();
            }
        }

        #endregion IFrameLocker implementation

        #region methods related to releasing inspections, not receiving inspections.

        /// <summary>
        /// Caller holds _MainLock. Returns true only when a release request has gone out and the
        /// released-frame event is awaited.
        /// </summary>
        private bool ReleaseUnwantedFrameLocked()
        {
            if (_PendingReleaseFrameNumber != 0)
            {
                // pending release is still incomplete.
                return false;
            }

            // The pool writes the chosen frame number straight into the pending field and marks
            // that entry RELEASING.
            if (_InspectionBufferManager.TakeInspectionForRelease(ref _PendingReleaseFrameNumber) == false)
            {
                _PendingReleaseFrameNumber = 0;
                return false;
            }

            if (_CapturePort.SendReleaseFrame(_PendingReleaseFrameNumber) == false)
            {
                _PendingReleaseFrameNumber = 0;
                return false;
            }

            return true;
        }

        #endregion methods related to releasing inspections, not receiving inspections.

        #region methods related to receiving inspections.

        /// <summary>
        /// Caller holds _MainLock. Starts at most one receive; the pool also refuses while any
        /// entry is RECEIVING.
        /// </summary>
        private bool BeginReceivingNextInspectionLocked()
        {
            if (ServiceState != ServiceStateType.SERVICE_RUNNING)
            {
                return false; // We're not running anymore...
            }

            if (_CapturePort.IsConnected == false)
            {
                return false;
            }

            if (_CapturedInspection != null)
            {
                return false; // A receive is in progress...
            }

            _CapturedInspection = _InspectionBufferManager.TakeInspectionForReceive();
            if (_CapturedInspection == null)
            {
                return false; // No buffers available .... 
            }

            _CapturedInspection.Reset();
            _CapturePort.BeginReceive(_CapturedInspection.RXBuffer);
            return true;
        }

        #endregion methods related to receiving inspections.

        #region Properties

        public CapturedInspectionPool.PoolInstance GetPoolInstance(int poolInstanceIndex)
        {
            return _InspectionBufferManager.GetPoolInstance(poolInstanceIndex);
        }

        /// <summary>
        /// Read without taking _MainLock.
        /// </summary>
        public uint LastReceivedFrameNumber
        {
            get { return _InspectionBufferManager.LastReceivedFrameNumber; }
        }

        /// <summary>
        /// Values set while not running are dropped. A raised index makes older RECEIVED entries
        /// UNLOCKED and an older FROZEN entry LOCKED on the pool's next pass.
        /// </summary>
        public uint LastChangeSetIndex
        {
            get { return _InspectionBufferManager.LastChangeSetIndex; }
            set
            {
                lock (_MainLock)
                {
                    if (ServiceState == ServiceStateType.SERVICE_RUNNING)
                    {
                        _InspectionBufferManager.LastChangeSetIndex = value;
                    }
                }
            }
        }

        public ChannelStatus ChannelStatus
        {
            get
            {
                return _CapturePort.ChannelStatus;
            }
        }

        /// <summary>
        /// Setting the same state raises no event; the event is raised after this setter's own lock
        /// is left, though callers holding _MainLock still hold it.
        /// </summary>
        public ServiceStateType ServiceState
        {
            get { return _ServiceState; }

            private set
            {
                lock (_MainLock)
                {
                    if (_ServiceState == value)
                    {
                        return;
                    }
                    _ServiceState = value;
                }
                FireServiceEvent(value);
            }
        }

        #endregion Properties
    }
}
