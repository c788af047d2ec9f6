/*
 * Holds what every connectable device shares, whether a discovered sensor or a local emulator:
 * identity strings, an address and connection flags. Bindings and other listeners follow changes
 * through INotifyPropertyChanged. The constructor sets only the identity strings; the address,
 * flags, login and protocol version are filled in later through their setters. Each setter raises
 * PropertyChanged only when the value actually changes. Derived classes supply the backup file
 * name and may override IsEmulator and IPAddress.
 */
using System;
using System.ComponentModel;
using BelveTor.Networking;

namespace BelveTor.Model
{
    /// <summary>
    /// What every connectable device shares, whether a discovered sensor or a local emulator:
    /// identity strings, address and connection flags. Every setter raises its own change event.
    /// </summary>
    public abstract class BaseSensorDescriptor : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Null until assigned; the constructor does not set it.
        /// </summary>
        private IPv4Address _IPAddress;
        private string _DeviceType;
        private string _SoftwareVersion;
        private string _BuildNumber;
        private string _ReleaseType;
        private string _ReleaseLabel;
        private string _SeriesID;
        /// <summary>
        /// Readonly and exposed without a setter, so it cannot change after construction.
        /// </summary>
        private readonly string _FamilyID;
        private bool _IsConnected;
        private bool _IsConnecting;
        private bool _IsIncompatible;
        /// <summary>
        /// Starts empty rather than null, so LoginName never returns null until null is assigned.
        /// </summary>
        private string _LoginName = String.Empty;
        /// <summary>
        /// Zero until a value is assigned.
        /// </summary>
        private int _SensorFirmwareProtocolVersion;

        #endregion

        #region Construction

        /// <summary>
        /// The connection flags start false and the protocol version starts at 0.
        /// </summary>
        protected BaseSensorDescriptor(string deviceType, string softwareVersion, string buildNumber, string releaseType,
                                       string releaseLabel, string seriesID, string familyID)
        {
            _DeviceType = deviceType;
            _SoftwareVersion = softwareVersion;
            _BuildNumber = buildNumber;
            _ReleaseType = releaseType;
            _ReleaseLabel = releaseLabel;
            _SeriesID = seriesID;
            _FamilyID = familyID;
        }

        #endregion

        #region Property Changed Event

        /// <summary>
        /// Raised after the field is updated, so a handler reading the property sees the new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The name is passed as a string, so it must be kept equal to the property name;
                // listeners filtering by name would miss a change if it differs.
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Member Functions

        /// <summary>
        /// File name offered when a backup of this device is saved.
        /// </summary>
        public abstract string DefaultFileName();

        #endregion

        #region Public Properties

        /// <summary>
        /// False here; a derived class overrides it.
        /// </summary>
        public virtual bool IsEmulator => false;

        public virtual IPv4Address IPAddress
        {
            get { return _IPAddress; }
            set
            {
                // Uses IPv4Address's != operator; unless that type overloads it, this compares
                // references, so a new but equal address still raises the event.
                if (_IPAddress != value)
                {
                    _IPAddress = value;
                    NotifyPropertyChanged("IPAddress");
                }
            }
        }

        public string DeviceType
        {
            get { return _DeviceType; }
            set
            {
                // String != compares by value, so assigning equal text raises nothing.
                if (_DeviceType != value)
                {
                    _DeviceType = value;
                    NotifyPropertyChanged("DeviceType");
                }
            }
        }

        public string SoftwareVersion
        {
            get { return _SoftwareVersion; }
            set
            {
                if (_SoftwareVersion != value)
                {
                    _SoftwareVersion = value;
                    NotifyPropertyChanged("SoftwareVersion");
                }
            }
        }

        public string BuildNumber
        {
            get { return _BuildNumber; }
            set
            {
                if (_BuildNumber != value)
                {
                    _BuildNumber = value;
                    NotifyPropertyChanged("BuildNumber");
                }
            }
        }

        public string ReleaseType
        {
            get { return _ReleaseType; }
            set
            {
                if (_ReleaseType != value)
                {
                    _ReleaseType = value;
                    NotifyPropertyChanged("ReleaseType");
                }
            }
        }

        public string ReleaseLabel
        {
            get { return _ReleaseLabel; }
            set
            {
                if (_ReleaseLabel != value)
                {
                    _ReleaseLabel = value;
                    NotifyPropertyChanged("ReleaseLabel");
                }
            }
        }

        public string SeriesID
        {
            get { return _SeriesID; }
            set
            {
                if (_SeriesID != value)
                {
                    _SeriesID = value;
                    NotifyPropertyChanged("SeriesID");
                }
            }
        }

        /// <summary>
        /// No setter, so no change event is ever raised for it.
        /// </summary>
        public string FamilyID
        {
            get { return _FamilyID; }
        }

        /// <summary>
        /// Set by the session service while a session with the device is open.
        /// </summary>
        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                // An unchanged value raises no event, so repeated assignments of the same flag do
                // not trigger listeners.
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    NotifyPropertyChanged("IsConnected");
                }
            }
        }

        /// <summary>
        /// Set by the application service from the start of a connect until it succeeds or fails.
        /// </summary>
        public bool IsConnecting
        {
            get { return _IsConnecting; }
            set
            {
                if (_IsConnecting != value)
                {
                    _IsConnecting = value;
                    NotifyPropertyChanged("IsConnecting");
                }
            }
        }

        /// <summary>
        /// True for a device whose series this program does not support.
        /// </summary>
        public bool IsIncompatible
        {
            get { return _IsIncompatible; }
            set
            {
                if (_IsIncompatible != value)
                {
                    _IsIncompatible = value;
                    NotifyPropertyChanged("IsIncompatible");
                }
            }
        }

        /// <summary>
        /// User logged in on this device; empty when none.
        /// </summary>
        public string LoginName
        {
            get { return _LoginName; }
            set
            {
                // Assigning null replaces the initial empty string.
                if (_LoginName != value)
                {
                    _LoginName = value;
                    NotifyPropertyChanged("LoginName");
                }
            }
        }

        /// <summary>
        /// Protocol version the device firmware reported in its sensor info.
        /// </summary>
        public int SensorFirmwareProtocolVersion
        {
            get { return _SensorFirmwareProtocolVersion; }
            set
            {
                // An int comparison, so only a real change in version raises the event.
                if (_SensorFirmwareProtocolVersion != value)
                {
                    _SensorFirmwareProtocolVersion = value;
                    NotifyPropertyChanged("SensorFirmwareProtocolVersion");
                }
            }
        }

        #endregion
    }
}
