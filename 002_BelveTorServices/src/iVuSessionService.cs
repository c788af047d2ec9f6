/*
 * Runs a sensor session over one PEG screen channel. StartService records the descriptor, creates
 * the Sensor, marks the session starting, then starts the channel thread and opens a connection to
 * the descriptor's IP address. The channel's port-state events then move the session to running or
 * tear it down. StopService undoes this in order: pinging off, channel closed and stopped,
 * descriptor and Sensor cleared, state settled as stopped or aborted. Dispose closes the channel
 * directly without going through StopService.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using BelveTor.Model;

namespace BelveTor.Services
{
    public class iVuSessionService : SessionService
    {
        /// <summary>
        /// A single channel serves the service's whole lifetime. Each restart reuses it through
        /// StartThread and OpenConnection.
        /// </summary>
        private readonly iVuPEGScreenChannel _iVuPEGScreenChannel = new iVuPEGScreenChannel("iVuPEGScreen", Model.ScopeServer.Scope.DeviceStatusChannel);
        /// <summary>
        /// A CONNECTED event is what promotes the session to running here. Any of the three failure
        /// events aborts it through StopService, which does nothing unless the session is starting
        /// or running.
        /// </summary>
        private void OnPortStateEvent(object sender, ChannelStateEventArgs e)
        {
            if (e.EventType == ChannelStateType.CONNECTED)
            {
                ServiceState = ServiceStateType.SERVICE_RUNNING;
                return;
            }

            if (e.EventType == ChannelStateType.CONNECTION_ABORTED ||
                e.EventType == ChannelStateType.CONNECTING_FAILED ||
                e.EventType == ChannelStateType.CONNECTION_LOST)
            {
                StopService(true, "");
            }
        }
        public int SensorFirmwareProtocolVersion { get; set; }
        public iVuSessionService()
        {
            _iVuPEGScreenChannel.PortStateEvent += OnPortStateEvent;
        }
        public iVuPEGScreenChannel PEGScreenChannel
        {
            get { return _iVuPEGScreenChannel; }
        }
        public override void SetSensorFirmwareProtocolVersion(int sensorFirmwareProtocolVersion)
        {
            SensorFirmwareProtocolVersion = sensorFirmwareProtocolVersion;
        }
        #region SensorSessionService - StartService/StopService
        // Expects information that has been verified good - connectable, contains appropriate information
        public override void StartService(BaseSensorDescriptor sensorDescriptor)
        {
            // Starting is allowed only from stopped or aborted. Any other state, including
            // shutting down, throws.
            if (sensorDescriptor == null)
            {
                throw new ArgumentNullException("sensorDescriptor");
            }

            if (ServiceState != ServiceStateType.SERVICE_ABORTED && ServiceState != ServiceStateType.SERVICE_STOPPED)
            {
                throw new Exception("Attempting to start SensorService when already started." + "  ServiceState=" + ServiceState.ToString());
            }

            // The descriptor is marked connected before the connection attempt completes. A later
            // failure event clears the mark in StopService.
            _TotalServiceFailures = 0;
            ActiveDescriptor = sensorDescriptor;
            ActiveDescriptor.IsConnected = true;
            Sensor = new Sensor(ActiveDescriptor);

            // As sessions may be restarted this lets the front end know something is going on
            ServiceState = ServiceStateType.SERVICE_STARTING;

            _iVuPEGScreenChannel.StartThread();
            // This only begins the attempt. Success or failure arrives later through
            // OnPortStateEvent.
            _iVuPEGScreenChannel.OpenConnection(sensorDescriptor.IPAddress.Text, 32300, 30000);
       }

       public override void StopService(Boolean isAborted = false, String abortInfo = "")
        {
            // Only a starting or running session is stopped, so repeated or late calls, including
            // failure events after shutdown, return early.
            if (ServiceState != ServiceStateType.SERVICE_STARTING &&
                ServiceState != ServiceStateType.SERVICE_RUNNING)
            {
                return;
            }

            if (ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN)
            {
                return;
            }

            ScopeChannels.Pinging.State = false;

            // The state is set to shutting down before the channel closes. Any failure event
            // raised during the close then re-enters StopService and returns at the state check.
            ServiceState = ServiceStateType.SERVICE_SHUTTING_DOWN;

            if (isAborted)
            {
                ServiceStatusInfo = "Service is aborting";
            }
            else
            {
                ServiceStatusInfo = "Service is shutting down";
            }

            if (_iVuPEGScreenChannel.IsConnected == true)
            {
                _iVuPEGScreenChannel.CloseConnection(true);
            }
            _iVuPEGScreenChannel.StopThread();

            // The status text set above is replaced by abortInfo, which is empty by default, once
            // the channel is down.
            ServiceStatusInfo = abortInfo;
            ActiveDescriptor.IsConnected = false;
            // Releasing the descriptor lets a later StartService bind a different sensor.
            ActiveDescriptor = null;

            if (Sensor != null)
            {
                // Prevent services from trying to access a bogus sensor that is in the process of shutting down
                Sensor = null;
                FirePropertyChanged("Sensor"); // New to circumvent memory managed (de-)initialization
            }

            // As sessions may be restarted this lets the front end know something is going on
            ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;
        }
        #endregion
        // This is how we handle system aborts of any service - not the normal closings of ourselves
        private void OnServiceEvent(object sender, ServiceEventArgs e)
        {
            // A subservice abort during startup aborts the whole session. Once the session is
            // running, the abort is only reported through FireEvent_ServiceFailure and the session
            // stays up. A running notification is accepted only from MaintenanceService, and any
            // other sender throws.
            if (e.State == ServiceStateType.SERVICE_ABORTED)
            {
                if (_ServiceState == ServiceStateType.SERVICE_STARTING)
                {
                    StopService(true, "Subservice failure detected");
                    return;
                }
                if (_ServiceState == ServiceStateType.SERVICE_RUNNING)
                {
                    FireEvent_ServiceFailure("Subservice failure detected");
                    return;
                }
            }
            else if (e.State == ServiceStateType.SERVICE_RUNNING)
            {
                if (sender == this.MaintenanceService)
                {
                    ServiceStatusInfo = "Starting Service: Background Inspections";
                }
                else
                {
                    throw new Exception("Unknown service specified during service event handler");
                }
            }
        }
        /// <summary>
        /// Clears the maintenance service reference, closes and stops the channel, then lets the
        /// base class dispose. State, descriptor and Sensor are not reset here, unlike in
        /// StopService.
        /// </summary>
        public override void Dispose()
        {
            this.MaintenanceService = null;
            if (_iVuPEGScreenChannel != null)
            {
                if (_iVuPEGScreenChannel.IsConnected == true)
                {
                    _iVuPEGScreenChannel.CloseConnection(true);
                }
                _iVuPEGScreenChannel.StopThread();
            }
            base.Dispose();
        }
    }
}
