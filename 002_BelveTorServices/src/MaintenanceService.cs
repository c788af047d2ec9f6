/*
 * Drives a sensor's maintenance channel. It connects and disconnects a SensorMaintenancePort and
 * sends framed requests for login, reboot, restore mode, inspection and settings transfers, images
 * and firmware files, then returns or parses the replies. Each outgoing frame is a
 * StandardImportHeader written at the start of the shared _TXBuffer, optionally followed by
 * payload bytes, and is sent after the port's receive handle is obtained; WaitFor then waits on
 * that handle. Public operations run their exchange inside a using scope on the single-count
 * _MainSemaphore around _TXBuffer and the port's LastError and receive buffer. Connection changes
 * come back through OnPortStateEvent, which moves ServiceState, and device results through
 * OnMaintenanceOperationEvent, which forwards them to Updated subscribers.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;

using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.UserProfiles;
using BelveTor.Common.Threading;

// Namespace for application
namespace BelveTor.Services
{
    /// <summary>
    /// Service for sensor maintenance operations (send inspection, reboot, etc)
    /// </summary>
    public class MaintenanceService : IService, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        #region local variables
        /// <summary>
        /// One logger for the class, keyed on the declaring type, so every message here is
        /// attributed to MaintenanceService.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The single port used for every request and reply in this class. It is created with the
        /// field, so the constructor can hook its events before any connection exists.
        /// </summary>
        private SensorMaintenancePort _SensorMaintenancePort =
            new SensorMaintenancePort(Model.ScopeServer.Scope.MaintenanceChannel);

        /// <summary>
        /// Initial, default, buffer length to TX upload/download data, this is the default value
        /// when instantiating a MaintenanceService object  (10000000) bytes, about 10MB 
        /// </summary>
        public static readonly int INIT_TX_BUFFER_LENGTH = 10000000;

        private static readonly uint P5_FW_HEADER_SIZE = 688u;

        /// <summary>
        /// Shared outgoing frame buffer: header at offset 0, payload right after it. Every send
        /// path overwrites it, and each caller in this class reaches those paths from inside a
        /// _MainSemaphore scope. A frame can therefore be assembled and sent without another
        /// request writing over it.
        /// </summary>
        private byte[] _TXBuffer = new byte[INIT_TX_BUFFER_LENGTH];
        private bool useNGManifest = true;
        /// <summary>
        /// 3 × 60 × 1000 = 180000 ms, the default limit for a reply wait or a semaphore
        /// acquisition.
        /// </summary>
        private const int TIMEOUT_MILLISECONDS = 3 * 60 * 1000; //3 minutes
        /// <summary>
        /// With a debugger attached the value is -1, which WaitHandle.WaitOne treats as an infinite
        /// wait, so pausing in the debugger does not end an exchange in a TimeoutException.
        /// StartTimeoutOverride and EndTimeoutOverride change this field at run time.
        /// </summary>
        private int TimeoutMsValue = Debugger.IsAttached ? -1 : TIMEOUT_MILLISECONDS;
        /// <summary>
        /// Read fresh on every call, so an override set by StartTimeoutOverride applies to the next
        /// wait, not to one already in progress.
        /// </summary>
        private int TimeoutMilliseconds { get { return TimeoutMsValue; } }

        /// <summary>
        /// Initial and maximum count are both 1, so at most one holder at a time. It guards the
        /// request/reply exchanges and the service start and stop transitions.
        /// </summary>
        private SemaphoreSlim _MainSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Volatile because the polling loops in StartServiceWaitForComplete and
        /// StopServiceWaitForComplete read it on one thread while port event handlers write it on
        /// another.
        /// </summary>
        private volatile ServiceStateType _ServiceState;

        /// <summary>
        /// Local failure codes. They are returned as uint through the same return value as the
        /// device's UserLoginResponseCode values, so callers compare the number against both enums.
        /// </summary>
        public enum LoginUserResponse : int
        {
            /// <summary>
            /// Listed but not returned by the code in this class.
            /// </summary>
            LOGIN_ERROR_MAINTENANCE_SERVICE_NOT_RUNNING = 1,
            LOGIN_INVALID_USERNAME_OR_PASSWORD_LENGTH = 2,
            LOGIN_INVALID_ACTION_TYPE = 3,
            /// <summary>
            /// Returned by LoginUser when the reply wait times out.
            /// </summary>
            LOGIN_ERROR_NO_RESPOND_FROM_DEVICE = 4,
            /// <summary>
            /// Returned by LoginUserLocked when the device answers with a code outside its accepted
            /// list.
            /// </summary>
            LOGIN_ERROR_INVALID_DEVICE_RESPONSE = 5,
        }

        #endregion

        #region Service Startup/shutdown
        /// <summary>
        /// Constructor, required to set up Port Close notification and initial Channel Status
        /// </summary>
        public MaintenanceService()
          : base()
        {
            // Marks the maintenance channel as pre-closed before any connection attempt, so
            // ChannelStatus has a defined state from construction.
            _SensorMaintenancePort.ChannelStatus.SetPreClosed(ServicePortAssignments.MaintenanceChannel);
            // Port state changes (connected, lost, failed) drive ServiceState through
            // OnPortStateEvent.
            _SensorMaintenancePort.PortStateEvent += OnPortStateEvent;
            // Device operation results flow through OnMaintenanceOperationEvent and on to Updated
            // subscribers.
            _SensorMaintenancePort.MaintenanceOperationEvent += OnMaintenanceOperationEvent;
        }

        /// <summary>
        /// Finalizer, required to guarantee orderly shutdown of service
        /// </summary>
        ~MaintenanceService()
        {
            // StopService returns at once unless the state is STARTING or RUNNING, so finalizing a
            // stopped service does nothing.
            StopService(false);
        }

        public void Dispose()
        {
            // Same path as the finalizer. Calling it more than once is harmless, because after the
            // first stop the state is STOPPED and StopService returns at its first check.
            StopService(false);
        }

        #region Bring service up/down async safe

        /// <summary>
        /// Both bodies are empty. Connection work starts in StartService, and results arrive
        /// through the port's events.
        /// </summary>
        public void StartThreads() { }
        public void StopThreads() { }

        /// <summary>
        /// Hidden from the debugger's step-into so stepping passes over the wait. Every request
        /// path funnels its reply wait through here.
        /// </summary>
        [DebuggerHidden]
        private void WaitFor(WaitHandle handle)
        {
            // Waits up to TimeoutMilliseconds for the reply handle; -1 waits forever. On expiry it
            // throws TimeoutException, which most public operations catch and log.
            if (!handle.WaitOne(TimeoutMilliseconds))
                throw new TimeoutException("Maintenance channel is frozen.");
        }

        /// <summary>
        /// Allow external service start and stop that will return when the
        /// service is completely attempted to be started or stopped regardless of start or stop
        /// being received async.  Waits up to the timeout for service to leave the STARTING state
        /// </summary>
        /// <param name="descriptor"></param>
        /// <param name="timeoutSpan"></param>
        public void StartServiceWaitForComplete(BaseSensorDescriptor descriptor, TimeSpan timeoutSpan)
        {
            // One deadline for the whole call, covering both the wait for a pending shutdown and
            // the wait for startup. Example: with a 5 s span, if shutdown takes 3 s only 2 s
            // remain for STARTING to clear.
            DateTime timeoutTime = System.DateTime.Now + timeoutSpan;
            // The state is read once here, so a transition made by another thread after this point
            // is picked up only by the polling loops below.
            switch (ServiceState)
            {
                case ServiceStateType.SERVICE_RUNNING: //already done,nothing to do
                    return;
                case ServiceStateType.SERVICE_SHUTTING_DOWN: //first we have to wait for shutdown to complete, then start
                    // Polls every 10 ms until the shutdown finishes or the deadline passes;
                    // StartService refuses to run from SHUTTING_DOWN.
                    while (ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN)
                    {
                        if (System.DateTime.Now > timeoutTime)
                            throw new TimeoutException();
                        Thread.Sleep(10);
                    }
                    StartService(descriptor);
                    break;

                // Another caller's start is already in flight, so this call only joins the wait
                // loop below.
                case ServiceStateType.SERVICE_STARTING: //already starting, wait for that to complete
                    break;
                case ServiceStateType.SERVICE_STOPPED:
                case ServiceStateType.SERVICE_ABORTED:
                default:
                    // STOPPED, ABORTED and any unlisted state start directly. StartService throws
                    // if the state changed to something else in the meantime.
                    StartService(descriptor);
                    break;
            }

            // STARTING clears when OnPortStateEvent sets RUNNING on CONNECTED or the failure path
            // sets ABORTED. The loop ends in either case, so a return does not by itself mean the
            // service is running.
            while (ServiceState == ServiceStateType.SERVICE_STARTING)
            {
                if (System.DateTime.Now > timeoutTime)
                    throw new TimeoutException();
                Thread.Sleep(10);
            }
        }

        public void StartService(BaseSensorDescriptor descriptor)
        {
            // The state check and the move to STARTING happen inside the semaphore scope, so two
            // concurrent StartService calls cannot both pass the check.
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "StartService"))
            {
                // Only STOPPED and ABORTED may start. Any other state, including RUNNING, throws.
                if ((ServiceState != ServiceStateType.SERVICE_ABORTED)
                  && (ServiceState != ServiceStateType.SERVICE_STOPPED))
                {
                    throw new Exception("Attempt to StartService when not stopped");
                }
                // STARTING is set before Connect, so the port's CONNECTED or failure event that
                // follows finds the service in a state it can move on from.
                ServiceState = ServiceStateType.SERVICE_STARTING;
                // Connect takes the descriptor's IPAddress; a null descriptor throws here, with
                // the state already at STARTING.
                _SensorMaintenancePort.Connect(descriptor.IPAddress, ServicePortAssignments.MaintenanceChannel);
            }
        }

        //alternate way, really make stop service - can wait until stopped
        public void StopServiceWaitForComplete(bool isAborted, TimeSpan timeoutSpan)
        {
            // Single deadline for waiting out STARTING and then SHUTTING_DOWN.
            DateTime timeoutTime = System.DateTime.Now + timeoutSpan;
            // SHUTTING_DOWN has no case, so it falls straight to the polling loop below and waits
            // for the stop already in progress.
            switch (ServiceState)
            {
                case ServiceStateType.SERVICE_STOPPED: //already done,nothing to do
                case ServiceStateType.SERVICE_ABORTED: //already done,nothing to do
                    return;
                // A stop during startup waits first for the connection attempt to settle, then
                // stops whatever state it reached.
                case ServiceStateType.SERVICE_STARTING: //first let start complete, wait for that to complete
                    while (ServiceState == ServiceStateType.SERVICE_STARTING)
                    {
                        if (System.DateTime.Now > timeoutTime)
                            throw new TimeoutException();
                        Thread.Sleep(10);
                    }
                    StopService(isAborted);
                    break;
                case ServiceStateType.SERVICE_RUNNING: //already running, can stop
                    // StopService changes state synchronously inside its own scope, so this path
                    // returns without polling.
                    StopService(isAborted);
                    return;
            }

            // After StopService, or when another caller is mid-shutdown, this loop waits until the
            // state leaves SHUTTING_DOWN or the deadline passes.
            while (ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN)
            {
                if (System.DateTime.Now > timeoutTime)
                    throw new TimeoutException();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Moves STARTING or RUNNING to SHUTTING_DOWN, disconnects the port if it is connected, and
        /// ends in ABORTED when isAborted is true, otherwise STOPPED. Any other starting state
        /// returns without touching the semaphore.
        /// </summary>
        public void StopService(bool isAborted)
        {
            // First check, taken without the semaphore. If the port reports DISCONNECTED from
            // inside Disconnect, the re-entrant StopService from OnPortStateEvent sees
            // SHUTTING_DOWN here and returns, so the stop does not run twice.
            if ((ServiceState != ServiceStateType.SERVICE_STARTING &&
                 ServiceState != ServiceStateType.SERVICE_RUNNING))
            {
                return;
            }
            else 
            { using (_MainSemaphore.WaitForHandleOrNull(TimeoutMilliseconds, "StopService"))
            {
                // avoid a deadlock on forced shutdown during startup...
                // ... but don't abort a ShutDown...
                if ((ServiceState != ServiceStateType.SERVICE_STARTING) &&
                     (ServiceState != ServiceStateType.SERVICE_RUNNING))
                    return;

                // SHUTTING_DOWN is published before Disconnect, so waiters in
                // StartServiceWaitForComplete and StopServiceWaitForComplete keep polling until
                // the final state is set.
                ServiceState = ServiceStateType.SERVICE_SHUTTING_DOWN;
                if (_SensorMaintenancePort.IsConnected)
                    _SensorMaintenancePort.Disconnect(ChannelStateType.DISCONNECTED, null);
                // Each change here raises ServiceEvent through the ServiceState setter:
                // SHUTTING_DOWN, then ABORTED or STOPPED.
                ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;
            }
            }
        }


        #endregion Bring service up/down async safe
        #endregion Service Startup/shutdown

        #region Occasional Event firing

        /// <summary>
        /// Raised only when FireEvent_ImageSnapSentCompleted is called; nothing else in this class
        /// raises it.
        /// </summary>
        public event EventHandler ImageSnapSentCompleted;
        public void FireEvent_ImageSnapSentCompleted()
        {
            // Copying the delegate to a local before the null test keeps a concurrent unsubscribe
            // from emptying it between the check and the call.
            EventHandler dlg = ImageSnapSentCompleted;
            if (dlg != null)
                dlg(this, new InspectionNotifierEventArgs());
        }

        /// <summary>
        /// Raised by the ServiceState setter, once for each actual change of state.
        /// </summary>
        public event EventHandler<ServiceEventArgs> ServiceEvent;

        private void FireServiceEvent(ServiceStateType serviceState)
        {
            EventHandler<ServiceEventArgs> dlg = ServiceEvent;
            if (dlg != null)
            {
                dlg(this, new ServiceEventArgs(serviceState));
            }
        }

        #endregion



        #region requests to sensor to send data to the device

        /// <summary>
        /// Sends a caller-supplied byte range as one frame with slot 0, for raw image data. Any
        /// exception, including a reply timeout, ends in the empty catch, so callers get neither a
        /// result nor an error from this path.
        /// </summary>
        private void SendBufferToSensor(byte[] byteBuffer, uint buffOffset, uint bufferLength, ushort payloadType)
        {
            try
            {
                using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "SendBufferToSensor"))
                {
                    // The uint offset and length are cast to int for Array.Copy. Values above
                    // int.MaxValue become negative and make the copy throw, which the catch below
                    // absorbs.
                    SendRequestLocked(payloadType, 0, byteBuffer, (int)buffOffset, (int)bufferLength);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the header for a payload of payloadLength bytes at offset 0 of _TXBuffer and
        /// returns the header size, which is where the caller puts the payload. Callers run inside
        /// the semaphore scope.
        /// </summary>
        private int WriteHeaderLocked(ushort payloadType, ushort slotNumber, int payloadLength)
        {
            StandardImportHeader importHeader = new StandardImportHeader();
            importHeader.PayloadType = payloadType;
            importHeader.SlotNumber = slotNumber;
            // PayloadInfoSizeBytes tells the device how many payload bytes follow the header; zero
            // means a header-only request.
            importHeader.PayloadInfoSizeBytes = (uint)payloadLength;

            int headerLength = importHeader.HeaderSizeBytes;
            int totalLength = headerLength + payloadLength;

            // Grows to twice the frame size, not to the exact size. Example: a header of H bytes
            // with a 12000000-byte payload exceeds the 10000000-byte default, so the new buffer
            // holds 2 × (H + 12000000) bytes and later frames up to that size need no new
            // allocation. The old contents are dropped, which is harmless because the header and
            // payload are written after this point.
            if (totalLength > _TXBuffer.Length)
                _TXBuffer = new byte[totalLength * 2];

            // A MemoryStream over an existing array writes in place and cannot grow, so the header
            // lands in _TXBuffer itself starting at index 0.
            using (MemoryStream memStream = new MemoryStream(_TXBuffer))
            {
                using (BinaryWriter binWriter = new BinaryWriter(memStream))
                {
                    importHeader.ToStream(binWriter);
                }
            }

            return headerLength;
        }

        /// <summary>
        /// Common request path: header, optional payload, send, then wait for the reply. The
        /// reply's outcome is read afterwards from the port (LastError, GetAndReleaseByteBuffer,
        /// login fields). A TimeoutException from WaitFor propagates to the caller.
        /// </summary>
        private void SendRequestLocked(ushort payloadType, ushort slotNumber = 0,
                                             byte[] buffer = null, int bufferOffset = 0,  int bufferLength = 0)
        {
            int headerSize;

            // A null buffer becomes an empty array, so header-only requests such as reboot pass no
            // payload and Array.Copy copies nothing.
            if (buffer == null)
                buffer = new byte[0];
            // A length of 0 means the whole buffer. Example: an inspection upload passes a
            // 5000-byte array with no length, so 5000 bytes follow the header.
            if (bufferLength == 0)
                bufferLength = buffer.Length;

            // Must run before the copy: it can replace _TXBuffer with a larger array, and the
            // payload has to land in the array that is sent.
            headerSize = WriteHeaderLocked(payloadType, slotNumber, bufferLength);

            // The payload starts directly after the header, so the frame on the wire is one
            // contiguous run of headerSize + bufferLength bytes.
            Array.Copy(buffer, bufferOffset, _TXBuffer, headerSize, bufferLength);

            // The receive handle is obtained before the bytes go out, so it already exists when
            // the reply arrives. WaitFor then blocks on it.
            var waitHandle = _SensorMaintenancePort.BeginReceiveData();
            _SensorMaintenancePort.SendRequestBytes(_TXBuffer, 0, headerSize + bufferLength);
            WaitFor(waitHandle);
        }

        /// <summary>
        /// Sends a header-only request carrying one boolean in the header's payload area. When
        /// inspectionNumber is -1 no slot is set and the flag goes at offset 0; any value of 0 or
        /// more becomes the SlotNumber and moves the flag to offset 4. Example:
        /// DownloadInspectionFromSensor(3, true) sets slot 3 with the flag at offset 4, while
        /// RebootSensor(false) uses offset 0.
        /// </summary>
        private void SendRequestWithBooleanFlag(ushort payloadType, int inspectionNumber, bool booleanFlag)
        {
            StandardImportHeader importHeader = new StandardImportHeader()
            {
                PayloadType = payloadType,
                PayloadInfoSizeBytes = 0
            };

            int inspectionNumberOffset = 0;
            
            if (inspectionNumber > -1)
            {
                // Cast to ushort; a value above 65535 wraps. The ushort overload of
                // DownloadInspectionFromSensor always takes this branch, because any ushort is
                // greater than -1.
                importHeader.SlotNumber = (ushort)inspectionNumber;
                inspectionNumberOffset = 4;
            }
  
           // The frame is only the header, since PayloadInfoSizeBytes is 0 and the flag travels
           // inside the header.
           int totalLength = importHeader.HeaderSizeBytes;

            if (totalLength > _TXBuffer.Length)
                _TXBuffer = new byte[totalLength * 2];

            // The flag is placed in the header object before ToStream, so the serialized header
            // carries it.
            importHeader.WriteBooleanToPayloadBuffer(booleanFlag, inspectionNumberOffset);

            using (MemoryStream memStream = new MemoryStream(_TXBuffer))
            {
                using (BinaryWriter binWriter = new BinaryWriter(memStream))
                {
                    importHeader.ToStream(binWriter);
                }
            }

            // Same order as SendRequestLocked: obtain the receive handle, send, then wait. A
            // timeout propagates to the public caller.
            var waitHandle = _SensorMaintenancePort.BeginReceiveData();
            _SensorMaintenancePort.SendRequestBytes(_TXBuffer, 0, totalLength);
            WaitFor(waitHandle);
        }

        /// <summary>
        /// Sends a file, or its first fileLength bytes, as one frame with slot 0. When fileLength
        /// is 0 the whole file is sent. Errors are logged and reported through Updated as
        /// INTERNAL_ERROR instead of being thrown, so firmware callers that start this on a
        /// background task see failures only as events.
        /// </summary>
        private void SendFileToSensor(System.IO.FileInfo fileName, ushort payloadType, uint fileLength = 0)
        {
            try
            {
                using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "SendFileToSensor"))
                {
                    int headerSize;
                    using (FileStream fileStream = new FileStream(fileName.FullName,
                        FileMode.Open,
                        FileAccess.Read))
                    {
                        using (BinaryReader fileReader = new BinaryReader(fileStream))
                        {
                            if (fileLength == 0)
                                fileLength = Convert.ToUInt32(fileStream.Length);

                            // The header size field carries fileLength, the number of bytes read
                            // below, so a preview send declares only the leading portion it
                            // actually sends.
                            headerSize = WriteHeaderLocked(payloadType, 0, (int)fileLength);
                            // Reads straight into _TXBuffer after the header, so no separate copy
                            // of the file contents is made.
                            fileReader.Read(_TXBuffer, headerSize, (int)fileLength);
                        }
                    }

                    // The file is closed before sending; only the bytes already in _TXBuffer go
                    // out.
                    var waitHandle = _SensorMaintenancePort.BeginReceiveData();
                    _SensorMaintenancePort.SendRequestBytes(_TXBuffer, 0, headerSize + (int)fileLength);
                    WaitFor(waitHandle);
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("SendFileToSensor failed for {0}", fileName.FullName), ex);
                // Zero values for the numeric arguments; subscribers learn only that an internal
                // error happened, not which file.
                FireEvent_Updated(new MaintenanceOperationEventArgs(MaintenanceOperationEventType.INTERNAL_ERROR, 0, 0));
            }
        }

        #endregion requests to sensor to send data to the device

        #region Service Notification Event Handling

        /// <summary>Event raised when an Inspection is uploaded or downloaded</summary>
        public event EventHandler<MaintenanceOperationEventArgs> Updated;
        /// <summary>
        /// Raised by OnMaintenanceOperationEvent for every device operation event, by
        /// OnPortStateEvent on connect and on failure, and by SendFileToSensor on errors.
        /// </summary>
        private void FireEvent_Updated(MaintenanceOperationEventArgs arg)
        {
            EventHandler<MaintenanceOperationEventArgs> dlg = Updated;
            if (dlg != null)
                dlg(this, arg);
        }

        /// <summary>
        /// Raises PropertyChanged with the given name; no property in this class calls it.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyID)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyID));
            }
        }

        /// <summary>
        /// Maps port channel events to service state. CONNECTED completes a start, DISCONNECTED is
        /// a normal stop, and the three failure kinds stop as aborted and then tell subscribers the
        /// service disconnected.
        /// </summary>
        public void OnPortStateEvent(object sender, ChannelStateEventArgs e)
        {
           Log.DebugFormat("OnPortStateEvent (Event==>{0})", e.EventType.ToString());
           switch (e.EventType)
           {
              case ChannelStateType.CONNECTED:
                 // Setting RUNNING is what releases the STARTING polling loop in
                 // StartServiceWaitForComplete.
                 ServiceState = ServiceStateType.SERVICE_RUNNING;
                 FireEvent_Updated(new MaintenanceOperationEventArgs(MaintenanceOperationEventType.CONNECTED, 0, 0));
                 break;
              case ChannelStateType.DISCONNECTED:
                 // StopService(false) ends in STOPPED. If this event arrives during StopService's
                 // own Disconnect, the state is already SHUTTING_DOWN and the call returns at
                 // once.
                 StopService(false);
                 break;
              case ChannelStateType.CONNECTING_FAILED:
              case ChannelStateType.CONNECTION_LOST:
              case ChannelStateType.CONNECTION_ABORTED:
                 // The stop happens before the DISCONNECTED notification, so subscribers already
                 // see ABORTED when the event reaches them.
                 StopService(true);
                 FireEvent_Updated(new MaintenanceOperationEventArgs(MaintenanceOperationEventType.DISCONNECTED, 0, 0));
                 break;
              default:
                 Log.Error(string.Format("EventType of {0} unhandled in MaintenanceService", e.EventType.ToString()));
                 break;

           }
        }

        /// <summary>
        /// Registers device-side errors with RuntimeError, then forwards every event, error or not,
        /// to Updated subscribers.
        /// </summary>
        public void OnMaintenanceOperationEvent(object sender, MaintenanceOperationEventArgs e)
        {
           Log.DebugFormat("OnPortStateEvent (Event==>{0})", e.EventType.ToString());
           switch (e.EventType)
           {
              case MaintenanceOperationEventType.InsufficientMemory:
              case MaintenanceOperationEventType.UploadVersionMismatch:
              case MaintenanceOperationEventType.UploadDeviceClassMismatch:
              case MaintenanceOperationEventType.INSPECTION_UPLOAD_ERROR_PARAM:
              case MaintenanceOperationEventType.UploadPlatformMismatch:
              case MaintenanceOperationEventType.UploadParseInspectionFailed:
              case MaintenanceOperationEventType.UploadParseImageAndAnimationsFailed:
                  // The error code is the event's numeric value shifted by
                  // MaintenanceMonitorPortMinError. For example, an event whose value is 7 maps to
                  // MaintenanceMonitorPortMinError + 7, so the two enums have to stay aligned for
                  // codes to match.
                  RuntimeError.Register(ErrorLocationType.PORT_MAINTENANCE_CHANNEL, (ErrorCodeType)((int)e.EventType + (int)ErrorCodeType.MaintenanceMonitorPortMinError), e.EventType.ToString());
                 break;

              case MaintenanceOperationEventType.DownloadMemoryError:
              case MaintenanceOperationEventType.INSPECTION_DOWNLOAD_ERROR_NO_SUCH_INSPECTION:
              case MaintenanceOperationEventType.INSPECTION_DOWNLOAD_ERROR_PARAM:
                  // Download failures use the same value-plus-offset mapping as the upload errors
                  // above.
                  RuntimeError.Register(ErrorLocationType.PORT_MAINTENANCE_CHANNEL, (ErrorCodeType)((int)e.EventType + (int)ErrorCodeType.MaintenanceMonitorPortMinError), e.EventType.ToString());
                  break;

              // Completions and notices that need no error registration; they are only forwarded
              // below.
              case MaintenanceOperationEventType.PowerDown:
              case MaintenanceOperationEventType.UploadNotCompleted:
              case MaintenanceOperationEventType.DownloadNotCompleted:
              case MaintenanceOperationEventType.INSPECTION_UPLOAD_COMPLETED:
              case MaintenanceOperationEventType.INSPECTION_DOWNLOAD_COMPLETED:
              case MaintenanceOperationEventType.DeviceSettingsUploaded:
              case MaintenanceOperationEventType.DeviceSettingsDownloaded:
              case MaintenanceOperationEventType.SENSOR_INFO_REQUEST_COMPLETED:
              case MaintenanceOperationEventType.SensorInfoMaskAndDisplayCodeDeleted:
              case MaintenanceOperationEventType.DISCONNECTED:
              case MaintenanceOperationEventType.InvalidSettingsBlock:
              case MaintenanceOperationEventType.FILE_UPLOAD_COMPLETED:
              case MaintenanceOperationEventType.UploadMoreAnimations:
              case MaintenanceOperationEventType.UploadParseAnimationsFailed:
              case MaintenanceOperationEventType.UploadAnimationLengthFailed:
              case MaintenanceOperationEventType.UploadAnimationDataLengthFailed:
					  break;

              default:
                 // Unlisted event types are logged but still forwarded by the line below.
                 Log.Error(string.Format("EventType of {0} unhandled in MaintenanceService", e.EventType.ToString()));
                 break;
           }
           // Forwarded after any error registration, so Updated handlers can read the error
           // already recorded.
           FireEvent_Updated(e);
         }
        #endregion Service Notification Event Handling

        #region User Login and Authentication

        /// <summary>
        /// Sends a header-only request and returns true only when the device's last login response
        /// is USER_LOGIN_REQUIRED. A timeout is logged and yields false, the same result as "not
        /// required". Other exceptions propagate.
        /// </summary>
        public bool IsLoginReqiured()
        {
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "IsLoginReqiured"))
            {
                try
                {
                    SendRequestLocked(StandardImportHeader.IMPORT_HEADER_USER_LOGIN_REQUIRED);

                    // The reply wait has finished, so the port's last login response belongs to
                    // this request.
                    if (_SensorMaintenancePort.GetLastLoginResponse() == (uint)UserLoginResponseCode.USER_LOGIN_REQUIRED)
                    {                        
                        return true;
                    }                        
                    else
                    {
                        return false;
                    }                      
                }
                catch (TimeoutException)
                {
                    Log.ErrorFormat("LoginUser timeout");
                }
            }

            return false;
        }

        /// <summary>
        /// Builds and sends a login frame and returns a uint that is either a local
        /// LoginUserResponse code or the device's UserLoginResponseCode. It uses _TXBuffer and the
        /// port's reply state without taking the semaphore itself; LoginUser calls it inside its
        /// scope. A reply timeout throws TimeoutException.
        /// </summary>
        public uint LoginUserLocked(string username, string password, uint ActionType)
        {
            // Usernames must be 0 to 31 characters; 32 or more is rejected before any device
            // contact. A null username is rejected, a null password is not.
            if (username == null || username.Length >= 32)
                return (uint)LoginUserResponse.LOGIN_INVALID_USERNAME_OR_PASSWORD_LENGTH;
            if ((password != null) && (password.Length >= 32))
                return (uint)LoginUserResponse.LOGIN_INVALID_USERNAME_OR_PASSWORD_LENGTH;

            // Master login for backup and restore is refused locally with the device's own denial
            // code, so the caller handles it like a device answer.
            if (UserProfile.IsMasterLoging(username) && ActionType == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_BACKUP_RESTORE)
            {
                return (uint)UserLoginResponseCode.USER_ACCESS_DENIED_FOR_MASTER_LOGIN;
            }

            //Valid ActionType values	
            //IMPORT_HEADER_USER_LOGIN_TO_CONNECT
            //IMPORT_HEADER_USER_LOGIN_TO_BACKUP_RESTORE
            //IMPORT_HEADER_USER_LOGIN_TO_FW_UPDATE
            //IMPORT_HEADER_USER_LOGIN_TO_NETWORK_ADDR_AND_NAME
            if (ActionType != StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT &&
                ActionType != StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_BACKUP_RESTORE && 
                ActionType != StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_FW_UPDATE &&
                ActionType != StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_NETWORK_ADDR_AND_NAME
                )
            {
                // Any action type outside the four accepted values is rejected before anything is
                // sent.
                return (uint)LoginUserResponse.LOGIN_INVALID_ACTION_TYPE;
            }

            //convert username to (ASCII) byte array
            byte[] usernameBytes = System.Text.Encoding.ASCII.GetBytes(username);

            //convert password to an MD5 hash
            byte[] md5HashBytes = null;

            //MD5 hash for the password string if it is not null.
            if (password == null)
                password = "";

            // Master logins use CalculateMasterHash and all others CalculateMd5HashHex, both
            // computed over the password, with null already turned into an empty string.
            if (UserProfile.IsMasterLoging(username))
                md5HashBytes = UserProfile.CalculateMasterHash(password);
            else
                md5HashBytes = UserProfile.CalculateMd5HashHex(password);

            //Create and setup the header
            StandardImportHeader header = new StandardImportHeader();
            // The action type travels as the header's PayloadType, which tells the device which
            // login action is meant.
            header.PayloadType = (ushort)ActionType;
            header.SlotNumber = 0;
            // Zero payload: the credentials are carried inside the header's payload area, not
            // after the header.
            header.PayloadInfoSizeBytes = 0;


            int headerSize = header.HeaderSizeBytes;

            if (headerSize > _TXBuffer.Length)
                _TXBuffer = new byte[headerSize * 2];

            // The username goes at bytes 0 to 31 and the hash at 32 onward of this area. The
            // 31-character limit keeps the username inside its 32-byte field.
            byte[] payloadBufferInHeader = header.PayloadUnionBuffer;

            //Copy the username bytes to the first 32 bytes of the payload buffer from header.
            System.Array.Copy(usernameBytes, 0, payloadBufferInHeader, 0, usernameBytes.Length);

            //Copy the md5HashBytes to the second 32 bytes of the payload buffer from header.
            if (md5HashBytes != null)
                System.Array.Copy(md5HashBytes, 0, payloadBufferInHeader, 32, md5HashBytes.Length);

            // The header is serialized after the credentials are placed, so the frame written into
            // _TXBuffer contains them.
            using (MemoryStream memStream = new MemoryStream(_TXBuffer))
            {
                using (BinaryWriter binWriter = new BinaryWriter(memStream))
                {
                    header.ToStream(binWriter);
                }
            }

            // Same order as the other request paths: obtain the receive handle, send the
            // header-only frame, then wait.
            var waitHandle = _SensorMaintenancePort.BeginReceiveData();
            _SensorMaintenancePort.SendRequestBytes(_TXBuffer, 0, headerSize);
            WaitFor(waitHandle);

            // Read after the wait, so it is the device's answer to this login.
            uint response = _SensorMaintenancePort.GetLastLoginResponse();
            
            // Only these seven device codes pass through unchanged; USER_PROFILE_SAVE_FAILED and
            // USER_ACCESS_DENIED_FOR_MASTER_LOGIN are passed back to the caller as device answers,
            // not turned into local errors.
            if (response == (uint)UserLoginResponseCode.USER_PROFILE_SAVE_SUCCESSFULLY ||
                response == (uint)UserLoginResponseCode.USER_PROFILE_LOGIN_SUCCESSFULLY ||
                response == (uint)UserLoginResponseCode.USER_PROFILE_LOGOUT_SUCCESSFULLY ||
                response == (uint)UserLoginResponseCode.USER_PROFILE_SAVED ||
                response == (uint)UserLoginResponseCode.USER_PROFILE_LOADED ||
                response == (uint)UserLoginResponseCode.USER_PROFILE_SAVE_FAILED ||
                response == (uint)UserLoginResponseCode.USER_ACCESS_DENIED_FOR_MASTER_LOGIN
                )
            {
                return response;
            }
            else
            {
                return (uint)LoginUserResponse.LOGIN_ERROR_INVALID_DEVICE_RESPONSE;
            }
        }

        /// <summary>
        /// Runs LoginUserLocked inside the semaphore scope and returns the device's session token
        /// through token. On a reply timeout the result is LOGIN_ERROR_NO_RESPOND_FROM_DEVICE and
        /// token stays 0. Local validation failures still read the port's last token, since that
        /// read follows LoginUserLocked whatever it returned.
        /// </summary>
        public uint LoginUser(string username, string password, uint actionType, out uint token)
        {
            token = 0;
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "LoginUser"))
            {
                try
                {
                    var response = LoginUserLocked(username, password, actionType);
                    // Read in the same semaphore scope as the login, so another exchange cannot
                    // change the port's last token in between.
                    token = _SensorMaintenancePort.GetLastLoginToken();
                    return response;
                }
                catch (TimeoutException)
                {
                    Log.ErrorFormat("LoginUser timeout");
                }
            }

            return (uint)LoginUserResponse.LOGIN_ERROR_NO_RESPOND_FROM_DEVICE;
        }

        /// <summary>
        /// Enters Restore Mode.
        /// The server will only process a Restore (downloaded) inspection, 
        /// and the machine network establishment/authentication will not be taking place in this
        /// state of operation.  Any upload payload will be assumed to be the restored
        /// inspection.
        /// </summary>
        /// <param name="skipRestoreUserProfiles"></param>
        public void EnterRestoreMode(bool skipRestoreUserProfiles)
        {
           // Timeouts are logged and swallowed, and device errors are only logged, so the caller
           // gets no indication whether restore mode was entered.
           using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "EnterRestoreMode"))
           {
              try
              {
                 EnterRestoreModeLocked(skipRestoreUserProfiles);
              }
              catch (TimeoutException)
              {
                 Log.ErrorFormat("EnterRestoreMode timeout");
              }

              // don't attempt on a timeout, it'll just time-out again anyway
              if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
              {
                 Log.ErrorFormat("EnterRestoreMode error: {0}", _SensorMaintenancePort.LastError);
              }
              
           }
        }
        #endregion

        #region synchronous request to send data to the device

        /// <summary>
        /// Enter Restore Mode private wrapper
        /// </summary>
        /// <param name="argSkipUserProfiles"></param>
        private void EnterRestoreModeLocked(bool argSkipUserProfiles)
        {
            // Passing -1 leaves the slot unset and puts the skip flag at offset 0 of the header's
            // payload area.
            SendRequestWithBooleanFlag(StandardImportHeader.IMPORT_HEADER_ENTER_RESTORE_MODE, -1, argSkipUserProfiles);
        }

        /// <summary>
        /// Server be restarted upon receipt of this request.
        /// </summary>
        public void RebootSensor()
        {
           // The plain reboot sends a header-only request. Timeouts and device errors are logged,
           // not thrown.
           using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "RebootSensor"))
           {
              try
              {
                 RebootSensorLocked();
              }
              catch (TimeoutException)
              {
                 Log.ErrorFormat("RebootSensor timeout");
              }

              // don't attempt on a timeout, it'll just time-out again anyway
              if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
              {
                 Log.ErrorFormat("RebootSensor error: {0}", _SensorMaintenancePort.LastError);
              }
           }
        }
        /// <summary>
        /// Server be restarted upon receipt of this request.  User profiles may be stored on sensor if argLogout is False
        /// </summary>
        public void RebootSensor(bool argLogout)
        {
           using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "RebootSensor"))
           {
              try
              {
                 // The same reboot payload type, this time carrying argLogout as the boolean at
                 // offset 0.
                 SendRequestWithBooleanFlag(StandardImportHeader.IMPORT_HEADER_REBOOT, -1, argLogout);
                 
              }
              catch (TimeoutException)
              {
                 Log.ErrorFormat("RebootSensor timeout");
              }

              // don't attempt on a timeout, it'll just time-out again anyway
              if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
              {
                 Log.ErrorFormat("RebootSensor error: {0}", _SensorMaintenancePort.LastError);
              }
           }
        }

        private void RebootSensorLocked()
        {
           SendRequestLocked(StandardImportHeader.IMPORT_HEADER_REBOOT);
        }

        /// <summary>Request to download Inspection slot list from Sensor.  
        /// The received buffer is parsed into the list of slot numbers.
        /// </summary>
        public List<UInt32> DownloadInspectionSlotListFromSensor()
        {
            // Returns the slot numbers stored on the sensor, or null on timeout or device error. A
            // reply shorter than its own count declares makes BinaryReader throw
            // EndOfStreamException, which propagates.
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "DownloadInspectionSlotListFromSensor"))
            {
                try
                {
                    DownloadInspectionSlotListFromSensorLocked();
                }
                catch (TimeoutException)
                {
                    Log.ErrorFormat("Inspection Slot List download timeout");
                    return null;
                }

                // don't attempt on a timeout
                if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
                {
                    Log.ErrorFormat("Inspection Slot List download error: {0}", _SensorMaintenancePort.LastError);
                    return null;
                }

                // Parsing happens inside the semaphore scope, so the buffer taken here is the
                // reply to this request.
                byte[] Buffer = _SensorMaintenancePort.GetAndReleaseByteBuffer();

                Log.DebugFormat("DownloadSlots buffer.length={0}", Buffer.Length);

                // Reply layout is a uint count followed by that many uint slot numbers, read
                // little-endian by BinaryReader. Example: bytes 02 00 00 00 05 00 00 00 09 00 00
                // 00 give count 2 and the list [5, 9].
                using (BinaryReader bufferReader = new BinaryReader(new MemoryStream(Buffer)))
                {
                    uint inspectionCount = bufferReader.ReadUInt32();
                    Log.DebugFormat("DownloadSlots inspectionCount={0}", inspectionCount);

                    List<uint> inspectionSlotList = new List<uint>();
                    // Reads exactly inspectionCount entries; any bytes after them are ignored.
                    while(inspectionSlotList.Count < inspectionCount)
                    {
                        uint slot = bufferReader.ReadUInt32();
                        Log.DebugFormat("DownloadSlots slot={0}", slot);
                        inspectionSlotList.Add(slot);
                    }
                    Log.DebugFormat("DownloadSlots.Complete");

                    return inspectionSlotList;
                }

            }
        }
        private void DownloadInspectionSlotListFromSensorLocked()
        {
            SendRequestLocked(StandardImportHeader.IMPORT_HEADER_DOWNLOAD_INSPECTION_SLOT_LIST);
        }


        /// <summary>Request to download Compatible Platform And Version Info from Sensor.  
        /// The received buffer is parsed into a CompatiblePlatformAndVersionInfo.
        /// </summary>
        public CompatiblePlatformAndVersionInfo DownloadCompatibleInspectionPlatformListFromSensor()
        {
            // Returns null on timeout or device error. Otherwise
            // CompatiblePlatformAndVersionInfo.FromStream parses the whole reply, and its
            // exceptions propagate.
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "DownloadCompatibleInspectionPlatformListFromSensor"))
            {
                try
                {
                    DownloadCompatibleInspectionPlatformListFromSensorLocked();
                }
                catch (TimeoutException)
                {
                    Log.ErrorFormat("Compatible Inspection Platform List download timeout");
                    return null;
                }

                // don't attempt on a timeout
                if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
                {
                    Log.ErrorFormat("Compatible inspection platform list download error: {0}", _SensorMaintenancePort.LastError);
                    return null;
                }

                byte[] Buffer = _SensorMaintenancePort.GetAndReleaseByteBuffer();

                Log.DebugFormat("CompatiblePlatformAndVersionInfo buffer.length={0}", Buffer.Length);

                using (Stream bufferReader = new MemoryStream(Buffer))
                {

                    CompatiblePlatformAndVersionInfo CPVInfo = null;
                    CPVInfo = new CompatiblePlatformAndVersionInfo();
                    CPVInfo.FromStream(bufferReader);

                    Log.DebugFormat("DownloadCompatiblePlatformList.Complete");

                    return CPVInfo;
                }

            }
        }
        private void DownloadCompatibleInspectionPlatformListFromSensorLocked()
        {
            SendRequestLocked(StandardImportHeader.IMPORT_HEADER_COMPATIBLE_PLATFORM_VERSION_LIST);
        }


        /// <summary>
        /// Sends the BMP file whole (fileLength 0) as a grayscale BMP payload. Only a null name
        /// throws here; missing files and send errors are absorbed inside SendFileToSensor and
        /// reported as an INTERNAL_ERROR event.
        /// </summary>
        public void SendBmpToSensor(string BmpFileName)
        {
            if (BmpFileName == null)
            {
                throw new ArgumentNullException("imageFileName");
            }
            SendFileToSensor(new System.IO.FileInfo(BmpFileName), StandardImportHeader.IMPORT_HEADER_IMAGE_GRAYSCALE_BMP, 0);
        }

        /// <summary>
        /// Sends bufferLength bytes starting at offset as a raw grayscale image. A bufferLength of
        /// 0 makes SendRequestLocked use the whole array. Only a null buffer throws; other failures
        /// are absorbed by SendBufferToSensor.
        /// </summary>
        public void SendRawImageToSensor(byte[] buffer, uint offset, uint bufferLength)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("RawBuffer");
            }
            SendBufferToSensor(buffer, offset, bufferLength, StandardImportHeader.IMPORT_HEADER_IMAGE_GRAYSCALE_RAW);
        }

        /// <summary>Request to upload Inspection (Buffer) to Sensor.</summary>
        public MaintenanceOperationEventType UploadInspectionToSensor(ushort inspectionNumber, byte[] buffer)
        {
            // Returns the port's LastError after the upload, SUCCESS or a specific failure, so
            // callers can tell the failure kinds apart. Timeouts are rethrown, unlike most
            // operations here.
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "UploadInspectionToSensor"))
            {
                Log.Debug("UploadInspectionToSensor.Start");
                try
                {
                    UploadInspectionToSensorLocked(inspectionNumber, buffer);
                }
                catch (TimeoutException)
                {
                    Log.ErrorFormat("Inspection upload timeout for:{0}", inspectionNumber);
                    throw;
                }
                MaintenanceOperationEventType lastEvent = _SensorMaintenancePort.LastError;

                // don't attempt on a timeout
                if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
                {
                    Log.ErrorFormat("Inspection {0} upload error:{1}", inspectionNumber, _SensorMaintenancePort.LastError);
                }
                Log.Debug("UploadInspectionToSensor.End");
                // return the actual last event so we can grok the real error
                return lastEvent;
            }
        }

        /// <summary>
        /// Slot 0 is rejected with an exception before anything is sent. The inspection bytes
        /// become the payload, and their full length is used.
        /// </summary>
        private void UploadInspectionToSensorLocked(ushort inspectionNumber, byte[] buffer)
        {
            if (inspectionNumber < 1)
            {
                throw new ArgumentNullException("UploadInspectionToSensorLocked: invalid inspectionNumber");
            }
            SendRequestLocked(StandardImportHeader.IMPORT_HEADER_UPLOAD_INSPECTION, inspectionNumber, buffer);
        }

        /// <summary>
        /// Request to download an Inspection from Sensor.  Returns the
        /// received inspection bytes, or null on error
        /// </summary>
        public byte[] DownloadInspectionFromSensor(ushort inspectionNumber)
        {
            // Returns the downloaded inspection bytes, or null on timeout or device error. A slot
            // number of 0 throws from the Locked method, and that exception is not caught here.
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "DownloadInspectionFromSensor"))
            {
                try
                {
                    DownloadInspectionFromSensorLocked(inspectionNumber);
                }
                catch (TimeoutException)
                {
                    Log.ErrorFormat("Inspection download timeout for:{0}", inspectionNumber);
                    return null;
                }

                // don't attempt on a timeout
                if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
                {
                    Log.ErrorFormat("Inspection {0} download error:{1}", inspectionNumber, _SensorMaintenancePort.LastError);
                    return null;
                }
                // Read inside the semaphore scope, so the buffer belongs to this download.
                return _SensorMaintenancePort.GetAndReleaseByteBuffer();
            }
        }

        /// <summary>
        /// Request to download an Inspection from Sensor.  Returns the
        /// received inspection bytes, or null on error
        /// </summary>
        public byte[] DownloadInspectionFromSensor(ushort inspectionNumber, bool argLogout)
        {
            // Unlike the single-argument overload there is no slot-0 check, and argLogout travels
            // at offset 4 with the slot in the header.
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "DownloadInspectionFromSensor"))
            {
                try
                {
                    //the 4 byte offset is in the SendRequestWithBooleanFlag
                    SendRequestWithBooleanFlag(StandardImportHeader.IMPORT_HEADER_DOWNLOAD_INSPECTION, inspectionNumber, argLogout);
                }
                catch (TimeoutException)
                {
                    Log.ErrorFormat("Inspection download timeout for:{0}", inspectionNumber);
                    return null;
                }

                // don't attempt on a timeout
                if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
                {
                    Log.ErrorFormat("Inspection {0} download error:{1}", inspectionNumber, _SensorMaintenancePort.LastError);
                    return null;
                }
                return _SensorMaintenancePort.GetAndReleaseByteBuffer();

            }
        }

        /// <summary>
        /// The slot number goes into the header with no payload, so the request is header-only.
        /// </summary>
        private void DownloadInspectionFromSensorLocked(ushort inspectionNumber)
        {
            if (inspectionNumber < 1)
            {
                throw new ArgumentNullException("RequestToDownloadInspectionFromSensor: invalid inspectionNumber");
            }

            SendRequestLocked(StandardImportHeader.IMPORT_HEADER_DOWNLOAD_INSPECTION, inspectionNumber);
        }


        /// <summary>
        /// Upload settings to sensor.
        /// These settings include setup settings (password, currentInspectionNumber, sensor mode, etc),
        /// and product settings. Send product settings (all) encapsulated within
        /// the maintenance port packet
        /// </summary>
        public void UploadDeviceSettingsToSensor(byte[] buffer)
        {
            // Both a timeout and a device error end in an exception, unlike the downloads, which
            // return null. A caller therefore cannot mistake a failed settings upload for success.
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "UploadDeviceSettingsToSensor"))
            {
                try
                {
                    UploadDeviceSettingsToSensorLocked(buffer);
                }
                catch (TimeoutException)
                {
                    Log.ErrorFormat("DeviceSettings upload timeout");
                    throw;
                }

                // don't attempt on a timeout
                if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
                {
                    Log.ErrorFormat("DeviceSettings upload error:{0}", _SensorMaintenancePort.LastError);
                    throw new Exception("DeviceSettings upload error: " + _SensorMaintenancePort.LastError);
                }
            }
        }
        private void UploadDeviceSettingsToSensorLocked(byte[] buffer)
        {
            // Slot 0 with the settings bytes as the whole payload.
            SendRequestLocked(StandardImportHeader.IMPORT_HEADER_UPLOAD_DEVICE_SETTINGS, 0, buffer);
        }

        /// <summary>Request to download device settings from Sensor.  
        /// Device settings are retrieved via GetAndReleaseByteBuffer
        /// and returned, or null on error
        /// </summary>
        public byte[] DownloadDeviceSettingsFromSensor()
        {
            // Returns the raw settings bytes, or null on timeout or device error; parsing is left
            // to the caller.
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "DownloadDeviceSettingsFromSensor"))
            {
                try
                {
                    DownloadDeviceSettingsFromSensorLocked();
                }
                catch (TimeoutException)
                {
                    Log.ErrorFormat("DeviceSettings download timeout");
                    return null;
                }

                // don't attempt on a timeout
                if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
                {
                    Log.ErrorFormat("DeviceSettings download error:{0}", _SensorMaintenancePort.LastError);
                    return null;
                }
                return _SensorMaintenancePort.GetAndReleaseByteBuffer();
            }
        }

        private void DownloadDeviceSettingsFromSensorLocked()
        {
                SendRequestLocked(StandardImportHeader.IMPORT_HEADER_DOWNLOAD_DEVICE_SETTINGS);
        }

        /// <summary>Request to download Sensor Info from Sensor.  
        /// The received bytes are converted into a SensorInfo2 structure.
        /// </summary>

        public SensorInfo2 DownloadSensorInfoFromSensor()
        {
            // Created before the exchange, so every failure path returns a default-initialized
            // SensorInfo2 instead of null.
            var ret = new SensorInfo2();
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "DownloadSensorInfoFromSensor"))
            {
                try
                {
                    DownloadSensorInfoFromSensorLocked();
                }
                catch (TimeoutException)
                {
                    // No return here: after a timeout the method goes on to the LastError check
                    // below.
                    Log.ErrorFormat("Sensor Info download timeout");
                }
                // don't attempt on a timeout
                if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
                {
                    Log.ErrorFormat("Sensor Info download error: {0}", _SensorMaintenancePort.LastError);
                    return ret;
                }

                byte[] Buffer = _SensorMaintenancePort.GetAndReleaseByteBuffer();

                // A null reply buffer leaves ret at its default value.
                if (Buffer != null)
                {
                    // TOCUtils.BytesToStruct maps the reply bytes onto SensorInfo2.
                    ret = TOCUtils.BytesToStruct<SensorInfo2>(Buffer);
                }
            }
            return ret;
        }

        /// <summary>Request to download Sensor Info from Sensor.  
        /// SensorInfo will be downloaded into CoreInfo, return value is BYTE array.
        /// Get CoreInfo using ConvertBytesToStructure
        /// </summary>
        public byte[] DownloadSensorInfoFromSensor(bool argLogin)
        {
            // Returns the raw sensor-info bytes, or null on failure, and leaves the conversion to
            // the caller. argLogin is sent at offset 0 because the slot argument is -1.
            using (_MainSemaphore.WaitForHandleOrThrow(TimeoutMilliseconds, "DownloadSensorInfoFromSensor"))
            {
                try
                {
                    //in the SendRequestWithBooleanFlag case here the slot number is negative for "no offset" 
                    SendRequestWithBooleanFlag(StandardImportHeader.IMPORT_HEADER_DOWNLOAD_SENSOR_INFO, -1, argLogin);                
                }
                catch (TimeoutException)
                {
                    Log.ErrorFormat("Sensor Info download timeout");
                    return null;
                }

                // don't attempt on a timeout
                if (_SensorMaintenancePort.LastError != MaintenanceOperationEventType.SUCCESS)
                {
                    Log.ErrorFormat("Sensor Info download error: {0}", _SensorMaintenancePort.LastError);
                    return null;
                }
                return _SensorMaintenancePort.GetAndReleaseByteBuffer();
            }
        }
        private void DownloadSensorInfoFromSensorLocked()
        {
            SendRequestLocked(StandardImportHeader.IMPORT_HEADER_DOWNLOAD_SENSOR_INFO);
        }


        #endregion synchronous request to send data to the device

        #region implementation routines

        /// <summary>
        /// Reads the manifest size field from a firmware file header: 32 bytes skipped as padding,
        /// 4 bytes of checksum, then a 4-byte size read by BitConverter in the machine's byte
        /// order. Returns 0 when the declared size exceeds the file length. Example: a 5000000-byte
        /// file whose field holds 1200 yields 1200; a field of 6000000 yields 0.
        /// </summary>
        private static uint GetManifestSize(System.IO.FileInfo filePath)
        {
            uint maniSize = 0;

            using (FileStream fileStream = new FileStream(filePath.FullName,
                                                          FileMode.Open,
                                                          FileAccess.Read))
            {
                using (BinaryReader fileReader = new BinaryReader(fileStream))
                {
                    //get the size of the manifest from the header.
                    uint fileSize = Convert.ToUInt32(fileStream.Length);
                    byte[] padding = new byte[32];
                    fileReader.Read(padding, 0, 32);
                    byte[] checksum = new byte[4];
                    fileReader.Read(checksum, 0, 4);
                    byte[] manifestSize = new byte[4];
                    fileReader.Read(manifestSize, 0, 4);
                    maniSize = BitConverter.ToUInt32(manifestSize, 0);
                    // A size larger than the file cannot be valid, so it becomes 0, which makes
                    // FWUpdateSendManifest send nothing.
                    if (maniSize > fileSize)
                    {
                        maniSize = 0;
                    }
                    fileReader.Close();
                }
                fileStream.Close();
            }

            return maniSize;
        }

        /// <summary>
        /// ContinueFWUpdate sends a command compatible with linux systems header check
        /// </summary>
        /// <param name="factoryReset">flag indicating if a hard reset is needed</param>
        /// <param name="filePath">firmware file path</param>        
        public void ContinueFWUpdate(bool factoryReset, System.IO.FileInfo filePath)
        {
           // Sends the whole firmware file (fileLength 0) on a thread-pool task and returns at
           // once. The outcome arrives only through Updated events, including INTERNAL_ERROR from
           // SendFileToSensor.
           if (useNGManifest)
           {
              // factoryReset chooses the payload type: the manifest-with-reset type when true, the
              // manifest-and-payload type when false.
              if (factoryReset)
              {
                  // The task takes the semaphore itself inside SendFileToSensor, so it queues
                  // behind any exchange already in progress.
                  System.Threading.Tasks.Task.Run(() => SendFileToSensor(filePath,
                      StandardImportHeader.IMPORT_FIRMWARE_UPDATE_MANIFEST_WITH_RESET));
              }
              else
              {
                  System.Threading.Tasks.Task.Run(() =>SendFileToSensor(filePath,
                      StandardImportHeader.IMPORT_FIRMWARE_UPDATE_MANIFEST_AND_PAYLOAD));
              }
           }
           else
           {
               System.Diagnostics.Debugger.Break();
               System.Threading.Tasks.Task.Run(() => SendFileToSensor(filePath,
                   StandardImportHeader.IMPORT_FIRMWARE_UPDATE_FULL));
           }
        }

        /// <summary>
        /// FWUpdateSendManifest sends a command compatible with linux systems header check, as opposed to P5 SBC header.
        /// </summary>
        /// <param name="filePath">file to send; ignored if no manifest size can be read from it</param>

        public void FWUpdateSendManifest(System.IO.FileInfo filePath)
        {
           if (useNGManifest)
           {
              // Reads the file header synchronously on the caller's thread, so file-open errors
              // here throw to the caller instead of becoming an event.
              uint manifestSize = GetManifestSize(filePath);
              // A size of 0, whether absent or invalid, sends nothing and raises no event.
              if (manifestSize != 0)
              {
                 // The preview covers the manifest size plus four bytes from the start of the
                 // file. Example: a manifest size of 1000 sends the first 1004 bytes of the file.
                 uint previewSize = manifestSize + 4;
                 System.Threading.Tasks.Task.Run(() => SendFileToSensor(filePath,
                     StandardImportHeader.IMPORT_FIRMWARE_UPDATE_MANIFEST_PREVIEW, previewSize));
              }
           }
           else
           {
              System.Threading.Tasks.Task.Run(() => SendFileToSensor(filePath,
                  StandardImportHeader.IMPORT_FIRMWARE_UPDATE_PREVIEW, P5_FW_HEADER_SIZE));
           }
        }

        /// <summary>
        /// Reads the log file payload and parses it as a captured inspection; returns the payload length
        ///  </summary>
        public uint ProcessLogFile(BinaryReader fileReader)
        {
            // Takes the NEXTGEN_INSPECTION_DATA entry from the TOC data set read off the file. Its
            // bytes are an export header followed by the inspection payload.
            byte[] bufferBytes = TOCDataSet.Read(fileReader)[PayloadType.NEXTGEN_INSPECTION_DATA];

            // This takes the payload and makes it look like a network packet
            // after we have copied the payload into the stream
            StandardExportHeader header = new StandardExportHeader();
            // A fresh inspection object is built for each call.
            CapturedInspection inspection = new CapturedInspection(0);

            uint payloadLength = (uint)(fileReader.BaseStream.Length - fileReader.BaseStream.Position);
            using (MemoryStream memStream = new MemoryStream(bufferBytes))
            {
                using (BinaryReader binReader = new BinaryReader(memStream))
                {
                    // Consumes the export header from the entry bytes. Everything left after it is
                    // the payload.
                    header.FromStream(binReader, (int)(binReader.BaseStream.Length - binReader.BaseStream.Position));
                    // Overwrites the length computed from the file reader above; the result is the
                    // number of entry bytes remaining after the header.
                    payloadLength = (uint)(binReader.BaseStream.Length - binReader.BaseStream.Position);
                    byte[] buffer = new byte[payloadLength];
                    binReader.Read(buffer, 0, (int)payloadLength);
                    // Reset runs before the copy so no data from an earlier parse mixes with this
                    // payload.
                    inspection.Reset();  // remove entire payload archiveData, animation, temporaries, inspection, etc
                    inspection.StandardExportHeader.CopyFrom(header);
                    // The payload is fed in through RXBuffer and BytesReceived, the same way
                    // received network data is staged, so Parse treats it like a received packet.
                    inspection.RXBuffer.Prepare(buffer.Length);
                    System.Array.Copy(buffer, inspection.RXBuffer.Buffer, buffer.Length);
                    inspection.RXBuffer.BytesReceived = buffer.Length;
                    inspection.Parse();
                    // Moves the file stream back by the payload length, so after return the stream
                    // sits payloadLength bytes before where TOCDataSet.Read left it.
                    fileReader.BaseStream.Position -= payloadLength;
                }
            }

            return payloadLength;
        }
        #endregion implementation routines

        #region DataBindableProperties

        /// <summary>
        ///  sets and gets the current status of the service service
        /// </summary>
        public ServiceStateType ServiceState
        {
            // Reads the volatile field, so the polling loops see changes made on the port's event
            // threads.
            get
            {
                return _ServiceState;
            }
            // Private: state changes only through StartService, StopService and OnPortStateEvent.
            private set
            {
                // Assigning the current value again raises no ServiceEvent, so listeners get one
                // notification for each real transition.
                if (_ServiceState != value)
                {
                    _ServiceState = value;
                    FireServiceEvent(_ServiceState);
                }
            }
        }
        #endregion
        #region properties
        public ChannelStatus ChannelStatus
        {
            // Exposes the port's own status object, so it reflects the pre-closed state set in the
            // constructor and later port updates.
            get { return _SensorMaintenancePort.ChannelStatus; }
        }
        #endregion

        #region PropertyChanged Event Notification ...

        /// <summary>
        /// Declared for INotifyPropertyChanged. It is raised only through NotifyPropertyChanged.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        // change timeout for print scans
        public void StartTimeoutOverride(int newTimeMs)
        {
            // Overrides the debugger-attached -1 too; EndTimeoutOverride restores it.
            TimeoutMsValue = newTimeMs;
        }

        public void EndTimeoutOverride()
        {
            // Recomputes the default: -1 with a debugger attached, otherwise 180000 ms.
            TimeoutMsValue = Debugger.IsAttached ? -1 : TIMEOUT_MILLISECONDS;
        }

    }
}
