/*
 * Abstract base for a sensor session. Subclasses implement start, stop and firmware protocol
 * selection, while this class holds the active descriptor, the sensor, the service state and the
 * status text, and turns their changes into notifications. Setting ServiceState raises
 * PropertyChanged first and then ServiceStateUpdated, and it passes the sensor only when the new
 * state is running. ServiceFailure is raised only for the first failure counted. Both typed events
 * are invoked inside a ScopeSentinel built from the shared scope channels. Dispose drops
 * subscribers, stops threads and, if the service is starting or running, stops it as aborted.
 */
using System;
using System.ComponentModel;
using BelveTor.Model;
using BelveTor.Model.ScopeServer;



namespace BelveTor.Services
{
    /// <summary>
    /// Base class used to create more sensor-specific sensor session services
    /// </summary>
    public abstract class SessionService : INotifyPropertyChanged, IDisposable
    {
        public abstract void SetSensorFirmwareProtocolVersion(int sensorFirmwareProtocolVersion);

        #region ----------------------------------------------------
        #region Service controls

        public abstract void StartService(BaseSensorDescriptor descriptor);

        /// <summary>
        /// Dispose calls this with isAborted true and the default empty abortInfo when the service
        /// is still starting or running.
        /// </summary>
        public abstract void StopService(bool isAborted = false, string abortInfo = "");
        private BaseSensorDescriptor _ActiveDescriptor;
        /// <summary>
        /// Raises PropertyChanged only when the new descriptor differs from the current one by !=,
        /// so assigning the same descriptor again notifies no one.
        /// </summary>
        public BaseSensorDescriptor ActiveDescriptor
        {
            get
            {
                return _ActiveDescriptor;
            }
            set
            {
                if (_ActiveDescriptor != value)
                {
                    _ActiveDescriptor = value;
                    FirePropertyChanged("ActiveDescriptor");
                }
            }
        }
        #endregion
        #endregion

        private Sensor _Sensor;
        /// <summary>
        /// Unlike the other properties, this setter raises no PropertyChanged. The stored sensor
        /// only reaches listeners through ServiceStateUpdated when the state becomes running.
        /// </summary>
        public Sensor Sensor
        {
            get
            {
                return _Sensor;
            }
            set
            {
                _Sensor = value;
            }
        }

        /// <summary>
        /// Taken once from the static Scope.SensorSessionService when the object is built. Both
        /// typed events use it for their ScopeSentinel.
        /// </summary>
        private readonly SensorSessionServiceChannels _ScopeChannels = Scope.SensorSessionService;
        public SensorSessionServiceChannels ScopeChannels
        {
            get
            {
                return _ScopeChannels;
            }
        }
        /// <summary>
        /// Counts calls to FireEvent_ServiceFailure. Nothing in this class resets it, so only the
        /// first failure of this instance reaches ServiceFailure.
        /// </summary>
        protected int _TotalServiceFailures;

        protected ServiceStateType _ServiceState;
        public ServiceStateType ServiceState
        {
            get { return _ServiceState; }
            // Order matters: the field is updated and PropertyChanged is raised before
            // ServiceStateUpdated. On entering SERVICE_RUNNING, ActiveDescriptor is dereferenced
            // without a check, so it must already be set.
            protected set
            {
                if (value != _ServiceState)
                {
                    _ServiceState = value;

                    FirePropertyChanged("ServiceState");

                    if (_ServiceState == ServiceStateType.SERVICE_RUNNING)
                    {

                        ActiveDescriptor.IsConnecting = false;
                        FireEvent_ServiceStateUpdated(_ServiceState, _Sensor);
                    }
                    else
                    {
                        FireEvent_ServiceStateUpdated(_ServiceState);
                    }
                }
            }
        }

        private string _ServiceStatusInfo = "";
        public string ServiceStatusInfo
        {
            get { return _ServiceStatusInfo; }
            // A null value is stored as an empty string, so the getter never returns null.
            // PropertyChanged is raised on every set, even when the text is unchanged.
            set
            {
                if (value == null)
                {
                    _ServiceStatusInfo = "";
                }
                else
                {
                    _ServiceStatusInfo = value;
                }
                FirePropertyChanged("ServiceStatusInfo");
            }
        }

        public MaintenanceService MaintenanceService
        {
            get;
            set;
        }

        /// <summary>
        /// SensorSessionService firing events
        /// </summary>
        public event EventHandler<ServiceFailureEventArgs> ServiceFailure;
        public event EventHandler<ServiceEventArgs> ServiceEvent;



        /// <summary>
        /// The sensor argument is accepted but not passed on; ServiceEventArgs carries only the
        /// state.
        /// </summary>
        protected virtual void FireServiceEvent(ServiceStateType serviceState, Sensor sensor = null)
        {
            if (ServiceEvent != null)
            {
                ServiceEvent(this, new ServiceEventArgs(serviceState));
            }
        }

        public event EventHandler<SensorSessionServiceEventArgs> ServiceStateUpdated;

        /// <summary>
        /// Handlers run inside the using block, so the sentinel is disposed only after every
        /// subscriber has returned.
        /// </summary>
        protected void FireEvent_ServiceStateUpdated(ServiceStateType serviceState, Sensor sensor = null)
        {
            if (ServiceStateUpdated != null)
            {
                using (new ScopeSentinel(_ScopeChannels.FireServiceStateEvent))
                {
                    ServiceStateUpdated(this, new SensorSessionServiceEventArgs(serviceState, sensor));
                }
            }
        }

        protected void FireEvent_ServiceFailure(string errorInfo)
        {
            // Example: the first call brings the count to 1 and raises the event; a second call
            // brings it to 2 and is silently counted.
            _TotalServiceFailures += 1;

            if (_TotalServiceFailures == 1)
            {
                if (ServiceFailure != null)
                {
                    using (new ScopeSentinel(_ScopeChannels.FireServiceStateEvent))
                    {
                        ServiceFailure(this, new ServiceFailureEventArgs(errorInfo));
                    }
                }
            }
        }

        /// <summary>
        /// No-op defaults; subclasses that own threads override these, and Dispose relies on
        /// StopThreads.
        /// </summary>
        public virtual void StartThreads()
        {
        }

        public virtual void StopThreads()
        {
        }

        public virtual void Dispose()
        {
            // Subscribers are cleared before StopService runs, so any state change caused by
            // stopping notifies none of these three events. ServiceEvent is not cleared here.
            PropertyChanged = null;

            ServiceStateUpdated = null;
            ServiceFailure = null;

            StopThreads();

            if ((ServiceState == ServiceStateType.SERVICE_STARTING) ||
                (ServiceState == ServiceStateType.SERVICE_RUNNING))
            {
                StopService(true);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // This handles the IPropertyChanged implementation
        protected virtual void FirePropertyChanged(string propertyID)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyID));
            }
        }
    }
}
