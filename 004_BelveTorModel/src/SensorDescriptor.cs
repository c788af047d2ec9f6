/*
 * Holds the client-side state of one networked sensor, built from discovery replies, and raises
 * property-change notifications so bound views stay current. UpdateDiscoveryInfo is the main input
 * path: each reply is checked against the stored MAC address and skipped if its packet ID was
 * already seen. It then copies the reply into the properties, whose setters mostly notify only on
 * a real change and usually also notify the composite AdditionalPropertyInfo text. ConnectionState
 * acts as a small state machine with a shutdown latch and timed returns from REBOOT and NETADDRC,
 * and CheckForNotFound drops the sensor to NOT_FOUND once replies stop arriving. A static helper
 * checks user-entered strings against per-type length and uniqueness rules.
 */
#region [ using(s) ]

using System;
using System.Collections.Generic;
using System.Linq;

using BelveTor.Networking;
using BelveTor.Common;
using BelveTor.Model;
using BelveTor.Model.Values;

using System.Net;                            // for IPAddress
using System.Net.NetworkInformation;

using System.Threading.Tasks;
using log4net;

#endregion

namespace BelveTor.Model
{
    public class SensorDescriptor : BaseSensorDescriptor
    {
        #region [ private variable(s) ]
        private readonly ILog _log;
        private int _PacketVersion;
        private MACAddress _MACAddress;
        private IPv4Address _SubNetMask = new IPv4Address();
        private IPv4Address _GatewayAddress = new IPv4Address();
        private string _Name = "";
        private string _CurrentInspectionName = "";
        private int _CurrentInspectionSlotNumber;
        private string _SerialNumber;
        /// <summary>
        /// Protected so derived classes can read the state directly; a direct write here bypasses
        /// the ConnectionState setter, its shutdown latch, its timers and its notifications.
        /// </summary>
        protected ConnectionStateType _ConnectionState = ConnectionStateType.NOT_FOUND;
        private uint _PassCount;
        private uint _FailCount;
        private uint _MissedTriggerCount;
        private bool _IsFailing;
        /// <summary>
        /// Packet ID of the last discovery reply applied; UpdateDiscoveryInfo ignores any reply
        /// that carries this same ID.
        /// </summary>
        private uint _LatestDiscoveryID;
        private DateTime _LastConnectDate = new DateTime();
        private uint _FWUpdateStatus;
        private uint _ExportProgressCount;
        private uint _MaxNameLength;
        private bool _SecurityEnabled;
        /// <summary>
        /// The -1 initializer is always overwritten, because both constructors store
        /// loginCmdResponse, and the parameterless one passes 0.
        /// </summary>
        private int _LoginCmdResponse = -1;
        private uint _LoginCmdToken = 0;
        private string _EthernetLinkStatus = "";
        private uint _DiscoveryState;
        private int _TotalRemoteGUIConnections;
        private int _TotalEquipmentConnections;
        /// <summary>
        /// Environment.TickCount at the last applied discovery reply. It stays 0 until the first
        /// reply, so CheckForNotFound measures from system start until then.
        /// </summary>
        private int _LastDiscoveryPacketTickCount;
        private DiscoveryReplyPacket _LastReplyPacket;
        private IEnumerable<ConnectionStateType> _ConnectionStateWhiteList;

        /// <summary>
        /// Set by LatchShutdown. While set, the ConnectionState setter rejects a change to ONLINE,
        /// and any other accepted change clears it.
        /// </summary>
        private bool _ShutdownLatched = false;
        private bool _IsSubnetMatch = false;
        /// <summary>
        /// Ensures SuffixedSoftwareVersion subscribes its forwarding handler only once, on its
        /// first read.
        /// </summary>
        private bool _SuffixedSoftwareVersion_HandlersSetup = false;

        private bool _isVESensor = false;
        private bool _isiVuSensor = false;
        #endregion

        #region [ constructor(s) ]

        /// <summary>
        /// Chains to the full constructor with packet version 1, empty MAC and addresses, empty
        /// strings, NOT_FOUND, zero counts and zero name limit, security off, and link status "?".
        /// </summary>
        public SensorDescriptor()
            : this(1, new MACAddress(), new IPv4Address(), new IPv4Address(), new IPv4Address(), "", "", "", "", "", "", "",
         "", "", "", 0, ConnectionStateType.NOT_FOUND, 0, 0, "?", 0, 0, 0, 0, false, 0, 0)
        {
        }

        /// <summary>
        /// Stores the discovery data straight into the fields, so no change notifications fire
        /// during construction. Only the IP address goes through its property, which notifies
        /// AdditionalPropertyInfo.
        /// </summary>
        public SensorDescriptor(int packetVersion, MACAddress macAddress, IPv4Address ipAddress, IPv4Address subnetMask, IPv4Address gatewayAddress,
                                string name, string deviceTypeID, string softwareVersionID, string buildNumber, string releaseType, string releaseLabel,
                                string seriesID, string familyID, string serialNumber, string currentInspectionName, int currentInspectionSlotNumber, ConnectionStateType connectionState,
                                int totalRemoteGUIConnections, int totalEquipmentConnections, string ethernetLinkStatus, uint passCount,
                                uint failCount, uint missedTriggerCount, uint maxNameLength, bool SecurityEnabled, int loginCmdResponse, uint loginCmdToken)
            : base(deviceTypeID, softwareVersionID, buildNumber, releaseType, releaseLabel, seriesID, familyID)
        {
            // The logger name is this class's full name plus the MAC address text, or "Empty" when
            // no MAC is passed, so each sensor logs under its own name.
            _log = LogManager.GetLogger(string.Format("{0}.{1}",
                                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        macAddress ?? (object)"Empty"));

            _PacketVersion = packetVersion;
            _MACAddress = macAddress;
            IPAddress = ipAddress;
            _SubNetMask = subnetMask;
            _GatewayAddress = gatewayAddress;
            // Null becomes "", so Name is never null right after construction.
            _Name = String.IsNullOrEmpty(name) ? "" : name;
            _SerialNumber = serialNumber;
            _CurrentInspectionName = currentInspectionName;
            _CurrentInspectionSlotNumber = currentInspectionSlotNumber;
            _ConnectionState = connectionState;
            _TotalRemoteGUIConnections = totalRemoteGUIConnections;
            _TotalEquipmentConnections = totalEquipmentConnections;
            _EthernetLinkStatus = ethernetLinkStatus;
            _PassCount = passCount;
            _FailCount = failCount;
            _MissedTriggerCount = missedTriggerCount;
            _MaxNameLength = maxNameLength;
            _SecurityEnabled = SecurityEnabled;
            _LoginCmdResponse = loginCmdResponse;
            _LoginCmdToken = loginCmdToken;

            // Only a nonzero IPv4 address is pinged; the all-zero address built by the
            // parameterless constructor skips this block.
            if (IPAddress != null && IPAddress.AddressInt != 0)
            {
                var pingAddress = new IPAddress(IPAddress.AddressBytes);
                if (pingAddress != null)
                {
                    var pingSender = new Ping();
                    try
                    {
                        // Starts an asynchronous ping with the sensor address as the user token
                        // and returns without waiting for a reply; the timeout comes from
                        // ChannelConstants.
                        pingSender.SendAsync(pingAddress, ChannelConstants._SENSOR_DETECTION_PING_FIRST_DISCOVERED_TIMEOUT_MSEC, IPAddress);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Applies one discovery reply. A null reply throws ArgumentNullException, and a reply
        /// whose MAC differs from a stored non-null MAC throws, so one descriptor never mixes two
        /// devices. A reply with the same PacketUniqueID as the last one applied returns early and
        /// changes nothing, not even the tick count CheckForNotFound relies on.
        /// </summary>
        public virtual void UpdateDiscoveryInfo(DiscoveryReplyPacket replyPacket)
        {
            if (replyPacket == null)
            {
                throw new ArgumentNullException("updateDescriptor");
            }

            if (_MACAddress != null)
            {
                if (!_MACAddress.DoesMatch(replyPacket.MACAddress))
                {
                    throw new Exception("Attempt to update descriptors with different MAC addresses");
                }
            }

            if (_LatestDiscoveryID == replyPacket.PacketUniqueID)
            {
                return;
            }

            PacketVersion = replyPacket.PacketVersion;
            // Refreshing the tick count here is what keeps CheckForNotFound from marking the
            // sensor NOT_FOUND.
            _LastDiscoveryPacketTickCount = Environment.TickCount;
            MACAddress = replyPacket.MACAddress;
            IPAddress = replyPacket.IPAddress;
            LatestDiscoveryID = replyPacket.PacketUniqueID;

            // Comprehensive firmware versions sometimes mis-populate the ConnectionState flag.  Prevent this.
            var replyConnectionState = replyPacket.ConnectionState;
            // While the descriptor is in FWUPDATE, only a reply state of REBOOT or ONLINE is
            // accepted, and any other reply state is replaced by the current one. For example,
            // FWUPDATE with a reply of NOT_FOUND stays FWUPDATE, while a reply of REBOOT moves on
            // to REBOOT.
            if (ConnectionState == ConnectionStateType.FWUPDATE)
            {
                if (replyConnectionState != ConnectionStateType.REBOOT)
                {
                    if (replyConnectionState != ConnectionStateType.ONLINE)
                    {
                        replyConnectionState = ConnectionState;
                    }
                }
            }

            // This test still sees the unchanged current state, so a descriptor in FWUPDATE never
            // enters this branch on the same call; from REBOOT only ONLINE is taken.
            if (ConnectionState == ConnectionStateType.REBOOT) // lost connection to device when rebooting
            {
                if (replyConnectionState != ConnectionStateType.ONLINE)
                {
                    replyConnectionState = ConnectionState;
                }
            }

            // Version 1 and later replies fill the full field set. Older replies fill only
            // addresses, name, type, version, series and serial, and the other fields are reset to
            // defaults below.
            if (replyPacket.PacketVersion >= 1)
            {
                SubNetMask = replyPacket.SubNetMask;
                GatewayAddress = replyPacket.GatewayAddress;
                Name = String.IsNullOrEmpty(replyPacket.Name) ? "" : replyPacket.Name;
                DeviceType = replyPacket.DeviceType;
                SoftwareVersion = replyPacket.SoftwareVersion;
                BuildNumber = replyPacket.BuildNumber;
                ReleaseType = replyPacket.ReleaseType;
                ReleaseLabel = replyPacket.ReleaseLabel;
                SerialNumber = replyPacket.SerialNumber;
                SeriesID = replyPacket.SeriesID;
                // The reply gives a slot number but no inspection name, so the name is cleared on
                // each update.
                CurrentInspectionName = "";
                CurrentInspectionSlotNumber = replyPacket.ActiveInspectionSlotNumber;
                // Assigned through the setter, so the latch and timers apply. LastReplyPacket is
                // set only at the end of this method, so on the first reply it is still null here,
                // and a REBOOT state starts the 20-second return to ONLINE.
                ConnectionState = replyConnectionState;
                TotalRemoteGUIConnections = replyPacket.TotalRemoteGUIConnections;
                TotalEquipmentConnections = replyPacket.TotalEquipmentConnections;
                // Written to the field, so no EthernetLinkStatus notification is raised from here.
                _EthernetLinkStatus = replyPacket.EthernetLinkStatus;
                IsConnected = replyPacket.IsConnected;
                // Must run before PassCount and FailCount are overwritten, because it compares the
                // stored counts with the reply. Example: stored 10 passes and 2 fails, with a
                // reply of 10 passes and 3 fails, gives true. A reply of 11 passes and 3 fails
                // gives false.
                IsFailing = (PassCount == replyPacket.PassCount) && (FailCount < replyPacket.FailCount);
                PassCount = replyPacket.PassCount;
                FailCount = replyPacket.FailCount;
                MissedTriggerCount = replyPacket.MissedTriggerCount;
                MaxSensorNameLength = replyPacket.MaxNameLength;
                SecurityEnabled = replyPacket.SecurityEnabled;
                LoginCmdResponse = replyPacket.LoginResponse;
                LoginCmdToken = replyPacket.LoginToken;
            }
            else
            {
                // In this branch the link status, security and login fields keep their previous
                // values.
                SubNetMask = replyPacket.SubNetMask;
                GatewayAddress = replyPacket.GatewayAddress;
                Name = String.IsNullOrEmpty(replyPacket.Name) ? "" : replyPacket.Name;
                DeviceType = replyPacket.DeviceType;
                SoftwareVersion = replyPacket.SoftwareVersion;
                BuildNumber = "";
                ReleaseType = "";
                ReleaseLabel = "";
                SeriesID = replyPacket.SeriesID;
                SerialNumber = replyPacket.SerialNumber;
                CurrentInspectionName = "";
                CurrentInspectionSlotNumber = 0;
                ConnectionState = replyConnectionState;
                TotalRemoteGUIConnections = 0;
                TotalEquipmentConnections = 0;
                IsConnected = replyPacket.IsConnected;
                IsFailing = false;
                PassCount = 0;
                FailCount = 0;
                MissedTriggerCount = 0;
                // Older replies report no limit, so the sensor-name maximum is fixed at 127, the
                // same as the SensorName rule in ValidateStringRules.
                MaxSensorNameLength = 127;
            }

            // Set last; the ConnectionState setter above depends on this still being the previous
            // reply, or null, during the update.
            LastReplyPacket = replyPacket;
        }

        /// <summary>
        /// Reply most recently applied by UpdateDiscoveryInfo, or null before the first one. The
        /// ConnectionState setter and GetDeviceTypeDir treat null as never discovered.
        /// </summary>
        public DiscoveryReplyPacket LastReplyPacket
        {
            get { return _LastReplyPacket; }
            private set
            {
                if (_LastReplyPacket != value)
                {
                    _LastReplyPacket = value;
                    NotifyPropertyChanged("LastReplyPacket");
                }
            }
        }

        /// <summary>
        /// Checks a string against the length and uniqueness rules for its type and returns the
        /// validator's result. The maximum length defaults to 255 and is narrowed per type, and
        /// only tool and inspection names must be unique within uniqueList. A positive MaxStringLen
        /// overrides the per-type maximum: SensorName with MaxStringLen 0 allows 127 characters,
        /// and with 40 allows 40. If any step throws, NotImplemented is returned instead of an
        /// exception.
        /// </summary>
        public static StringValue.ValidatorResult ValidateStringRules(string value, StringValue.StringType stringType, List<string> uniqueList, int MaxStringLen = -1)
        {
            var result = StringValue.ValidatorResult.NotImplemented;
            try
            {
                uint max = 255;
                bool unique = false;
                switch(stringType)
                {
                    case StringValue.StringType.ToolName:
                        max = 32;
                        unique = true;
                        break;
                    case StringValue.StringType.InspectionName:
                        max = 80;
                        unique = true;
                        break;
                    case StringValue.StringType.SensorName:
                        max = 127;
                        break;
                    case StringValue.StringType.SensorNameWide:
                        max = 63;
                        break;
                    case StringValue.StringType.IpV4Address:
                        // IP address types keep the 255 default and no uniqueness flag; the type
                        // is still passed on to the rules below.
                        break;
                    case StringValue.StringType.IpV6Address:
                        break;
                }

                if (MaxStringLen > 0)
                {
                    max = (uint)MaxStringLen;
                }
                // The minimum length is 0, so an empty string passes the length check.
                var rules = new StringValue.Rules(0, max, stringType, unique);
                result = rules.ValidateString(value, uniqueList);
            }
            catch (Exception ex)
            {

            }
            return result;
        }

        public MACAddress MACAddress
        {
            get { return _MACAddress; }
            set
            {
                if (value != _MACAddress)
                {
                    _MACAddress = value;
                    NotifyPropertyChanged("MACAddress");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        /// <summary>
        /// Multi-line key=value summary for display, or "NA" when no MAC is known. Version 1 and
        /// later show the full set. Older versions show only packet version, serial number and
        /// discovery ID, ending in a newline. Most setters in this class also raise a notification
        /// for this property so the text refreshes.
        /// </summary>
        public string AdditionalPropertyInfo
        {
            get
            {
                if (_MACAddress != null)
                {
                    if (_PacketVersion >= 1)
                    {
                        return "PacketVersion=" + PacketVersion.ToString() + Environment.NewLine +
                                "BuildNumber=" + BuildNumber + Environment.NewLine +
                                "ReleaseType=" + ReleaseType + Environment.NewLine +
                                "ReleaseLabel=" + ReleaseLabel + Environment.NewLine +
                                "SeriesID=" + SeriesID + Environment.NewLine +
                                "FamilyID=" + FamilyID + Environment.NewLine +
                                "SerialNumber=" + SerialNumber.ToString() + Environment.NewLine +
                                "InspectionName=" + CurrentInspectionName.ToString() + Environment.NewLine +
                                "InspectionSlot=" + CurrentInspectionSlotNumber.ToString() + Environment.NewLine +
                                "PassCount=" + PassCount.ToString() + Environment.NewLine +
                                "FailCount=" + FailCount.ToString() + Environment.NewLine +
                                "MissedTriggers=" + MissedTriggerCount.ToString() + Environment.NewLine +
                                "IsFailing=" + IsFailing.ToString() + Environment.NewLine +
                                "LastDscvrID=" + LatestDiscoveryID.ToString() + Environment.NewLine +
                                "RemoteGUIConnections=" + TotalRemoteGUIConnections.ToString() + Environment.NewLine +
                                "EquipmentConnections=" + TotalEquipmentConnections.ToString() + Environment.NewLine +
                                "EthernetLinkStatus=" + EthernetLinkStatus + Environment.NewLine +
                                "SecurityEnabled=" + SecurityEnabled.ToString();
                    }
                    else
                    {
                        return "PacketVersion=" + PacketVersion.ToString() + Environment.NewLine +
                            "SerialNumber=" + SerialNumber.ToString() + Environment.NewLine +
                            "LastDscvrID=" + LatestDiscoveryID.ToString() + Environment.NewLine;
                    }
                }
                else
                {
                    return "NA";
                }
            }
        }

        public int PacketVersion
        {
            get { return _PacketVersion; }
            private set
            {
                if (_PacketVersion != value)
                {
                    _PacketVersion = value;
                    NotifyPropertyChanged("PacketVersion");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        /// <summary>
        /// Sets NOT_FOUND when more than timeout has passed since the last applied reply, measured
        /// as a millisecond TickCount difference. Example: a reply 3000 ms ago with a 5-second
        /// timeout leaves the state alone, and one 6000 ms ago sets NOT_FOUND. This goes through
        /// the setter, so a latched SHUTDOWN is replaced and the latch cleared.
        /// </summary>
        public void CheckForNotFound(TimeSpan timeout)
        {
            var pktTime = TimeSpan.FromMilliseconds(Environment.TickCount - _LastDiscoveryPacketTickCount);
            if (pktTime > timeout)
            {
                ConnectionState = ConnectionStateType.NOT_FOUND;
            }
        }

        /// <summary>
        /// Notifies AdditionalPropertyInfo on every assignment, even when the same address is
        /// assigned again.
        /// </summary>
        public override IPv4Address IPAddress
        {
            get { return base.IPAddress; }
            set
            {
                base.IPAddress = value;
                NotifyPropertyChanged("AdditionalPropertyInfo");
            }
        }

        public IPv4Address SubNetMask
        {
            get { return _SubNetMask; }
            set
            {
                if (_SubNetMask != value)
                {
                    _SubNetMask = value;
                    NotifyPropertyChanged("SubNetMask");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public IPv4Address GatewayAddress
        {
            get { return _GatewayAddress; }
            set
            {
                if (_GatewayAddress != value)
                {
                    _GatewayAddress = value;
                    NotifyPropertyChanged("GatewayAddress");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                // Compares case-insensitively with null treated as "". A change of case only, such
                // as "cam1" to "CAM1", neither stores nor notifies, and the old spelling stays.
                if ((_Name ?? "").ToUpper() != (value ?? "").ToUpper())
                {
                    _Name = value;
                    NotifyPropertyChanged("Name");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public string CurrentInspectionName
        {
            get { return _CurrentInspectionName; }
            private set
            {
                // Same case-insensitive comparison as Name, but without null handling, so both the
                // old and new values must be non-null.
                if (_CurrentInspectionName.ToUpper() != value.ToUpper())
                {
                    _CurrentInspectionName = value;
                    NotifyPropertyChanged("CurrentInspectionName");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public int CurrentInspectionSlotNumber
        {
            get { return _CurrentInspectionSlotNumber; }
            private set
            {
                if (_CurrentInspectionSlotNumber != value)
                {
                    _CurrentInspectionSlotNumber = value;
                    NotifyPropertyChanged("CurrentInspectionSlotNumber");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public string SerialNumber
        {
            get { return _SerialNumber; }
            set
            {
                // Case-insensitive like Name but without null handling, so both the stored and new
                // serial numbers must be non-null.
                if (_SerialNumber.ToUpper() != value.ToUpper())
                {
                    _SerialNumber = value;
                    NotifyPropertyChanged("SerialNumber");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        /// <summary>
        /// Change is detected by reference, so changing the contents of the same collection raises
        /// no notification.
        /// </summary>
        public IEnumerable<ConnectionStateType> ConnectionStateWhiteList
        {
            get { return _ConnectionStateWhiteList; }
            set
            {
                if (_ConnectionStateWhiteList != value)
                {
                    _ConnectionStateWhiteList = value;
                    NotifyPropertyChanged("ConnectionStateWhiteList");
                }
            }
        }

        /// <summary>
        /// Forces SHUTDOWN and latches it, so a later ONLINE, for example from discovery, is
        /// ignored. The latch is set after the assignment because the setter clears it on every
        /// accepted change.
        /// </summary>
        public void LatchShutdown()
        {
            ConnectionState = ConnectionStateType.SHUTDOWN;
            _ShutdownLatched = true;
        }

        /// <summary>
        /// Change-only setter that also schedules timed transitions. Task.Delay continuations call
        /// this setter again later, so it may run from a task continuation rather than from the
        /// original caller.
        /// </summary>
        public ConnectionStateType ConnectionState
        {
            get { return _ConnectionState; }
            set
            {
                if (_ConnectionState != value)
                {
                    // handle sequences
                    var originalValue = _ConnectionState;

                    // With the latch set, a change to ONLINE returns without storing, logging or
                    // notifying, and the latch stays set. Any other new state is stored and clears
                    // the latch below.
                    if (_ShutdownLatched)
                    {
                        if (value == ConnectionStateType.ONLINE)
                        {
                            return;
                        }
                    }
                    _ShutdownLatched = false;

                    _log.DebugFormat("ConnectionState {0} -> {1}", _ConnectionState, value);

                    _ConnectionState = value;

                    // A REBOOT before any discovery reply moves to ONLINE after 20 seconds,
                    // whatever the state is by then.
                    if (LastReplyPacket == null)
                    {
                        if (ConnectionState == ConnectionStateType.REBOOT)
                        {
                            Task.Delay(TimeSpan.FromSeconds(20)).ContinueWith(t =>
                            {
                                ConnectionState = ConnectionStateType.ONLINE;
                            });
                        }
                    }

                    // NETADDRC is temporary. After 10 seconds, or 20 once a reply has been seen,
                    // the state returns to the one held before NETADDRC, but only if nothing
                    // changed it meanwhile. Example: ONLINE to NETADDRC with no further change
                    // returns to ONLINE after the delay.
                    if (ConnectionState == ConnectionStateType.NETADDRC)
                    {
                        Task.Delay(LastReplyPacket == null ? TimeSpan.FromSeconds(10) : TimeSpan.FromSeconds(20)).ContinueWith(t =>
                        {
                            if (ConnectionState == ConnectionStateType.NETADDRC)
                            {
                                ConnectionState = originalValue;
                            }
                        });
                    }

                    // Raised after the timers are scheduled, and skipped entirely when the value
                    // is unchanged or a latched ONLINE was rejected.
                    NotifyPropertyChanged("ConnectionState");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public int TotalRemoteGUIConnections
        {
            get { return _TotalRemoteGUIConnections; }
            set
            {
                if (_TotalRemoteGUIConnections != value)
                {
                    _TotalRemoteGUIConnections = value;
                    NotifyPropertyChanged("TotalRemoteGUIConnections");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public int TotalEquipmentConnections
        {
            get { return _TotalEquipmentConnections; }
            set
            {
                if (_TotalEquipmentConnections != value)
                {
                    _TotalEquipmentConnections = value;
                    NotifyPropertyChanged("TotalEquipmentConnections");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public string EthernetLinkStatus
        {
            get { return _EthernetLinkStatus; }
            set
            {
                if (_EthernetLinkStatus != value)
                {
                    _EthernetLinkStatus = value;
                    NotifyPropertyChanged("EthernetLinkStatus");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public bool SecurityEnabled
        {
            get { return _SecurityEnabled; }
            private set
            {
                if (_SecurityEnabled != value)
                {
                    _SecurityEnabled = value;
                    NotifyPropertyChanged("SecurityEnabled");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public int LoginCmdResponse
        {
            get { return _LoginCmdResponse; }
            private set
            {
                if (_LoginCmdResponse != value)
                {
                    _LoginCmdResponse = value;
                    NotifyPropertyChanged("LoginCmdResponse");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public uint LoginCmdToken
        {
            get { return _LoginCmdToken; }
            private set
            {
                if (_LoginCmdToken != value)
                {
                    _LoginCmdToken = value;
                    NotifyPropertyChanged("LoginCmdToken");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public uint PassCount
        {
            get { return _PassCount; }
            private set
            {
                if (_PassCount != value)
                {
                    _PassCount = value;
                    NotifyPropertyChanged("PassCount");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public uint FailCount
        {
            get { return _FailCount; }
            private set
            {
                if (_FailCount != value)
                {
                    _FailCount = value;
                    NotifyPropertyChanged("FailCount");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public uint MissedTriggerCount
        {
            get { return _MissedTriggerCount; }
            private set
            {
                if (_MissedTriggerCount != value)
                {
                    _MissedTriggerCount = value;
                    NotifyPropertyChanged("MissedTriggerCount");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public uint MaxSensorNameLength
        {
            get { return _MaxNameLength; }
            private set
            {
                if (_MaxNameLength != value)
                {
                    _MaxNameLength = value;
                    NotifyPropertyChanged("MaxSensorNameLength");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public bool IsFailing
        {
            get { return _IsFailing; }
            private set
            {
                if (_IsFailing != value)
                {
                    _IsFailing = value;
                    NotifyPropertyChanged("IsFailing");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public uint LatestDiscoveryID
        {
            get { return _LatestDiscoveryID; }
            set
            {
                if (_LatestDiscoveryID != value)
                {
                    _LatestDiscoveryID = value;
                    NotifyPropertyChanged("LatestDiscoveryID");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        public uint FWUpdateStatus
        {
            get { return _FWUpdateStatus; }
            set
            {
                if (_FWUpdateStatus != value)
                {
                    _FWUpdateStatus = value;
                    NotifyPropertyChanged("FWUpdateStatus");
                    NotifyPropertyChanged("AdditionalPropertyInfo");
                }
            }
        }

        /// <summary>
        /// Plain storage with no change notification, unlike the properties around it.
        /// </summary>
        public uint ExportProgressCount
        {
            get { return _ExportProgressCount; }
            set
            {
                _ExportProgressCount = value;
            }
        }

        #region IsSubnetMatch
        /// <summary>
        /// Notifies only its own name, not AdditionalPropertyInfo; nothing in this class assigns
        /// it.
        /// </summary>
        public bool IsSubnetMatch
        {
            get { return _IsSubnetMatch; }
            set
            {
                if (value != _IsSubnetMatch)
                {
                    _IsSubnetMatch = value;
                    NotifyPropertyChanged("IsSubnetMatch");
                }
            }
        }
        #endregion
        /// <summary>
        /// Builds a display version from SoftwareVersion, ReleaseType and BuildNumber. The first
        /// read subscribes a handler that re-raises this property whenever one of those three
        /// changes, so change notifications for it begin only after it has been read once.
        /// </summary>
        public string SuffixedSoftwareVersion
        {
            get
            {
                // Setup handlers on first read of this property
                if (!_SuffixedSoftwareVersion_HandlersSetup)
                {
                    _SuffixedSoftwareVersion_HandlersSetup = true;
                    PropertyChanged += (s, e) =>
                    {
                        switch (e.PropertyName)
                        {
                            case "SoftwareVersion":
                            case "ReleaseType":
                            case "BuildNumber":
                                NotifyPropertyChanged("SuffixedSoftwareVersion");
                                break;
                            default:
                                break;
                        }
                    };
                }
                // Matched case-insensitively, and ReleaseType must be non-null. "Release" gives
                // the plain version, such as "2.1". "Eng" gives "2.1.Eng (345)", and any other
                // type, say "Beta", gives "2.1.Beta".
                if (ReleaseType.ToUpper() == "RELEASE")
                {
                    return SoftwareVersion;
                }
                else if (ReleaseType.ToUpper() == "ENG")
                {
                    return String.Format("{0}.{1} ({2})", SoftwareVersion, ReleaseType, BuildNumber);
                }
                else
                {
                    return String.Format("{0}.{1}", SoftwareVersion, ReleaseType);
                }
            }
        }

        public override string DefaultFileName()
        {
            // Name, then the IP text with dots turned into dashes, then the local time as
            // yyyyMMdd_HHmmss, joined by underscores, with a .sbk extension; IPAddress must be
            // non-null.
            return String.Format("{0}_{1}_{2:yyyyMMdd_HHmmss}.sbk", Name, IPAddress.Text.Replace('.', '-'), DateTime.Now);
        }

        /// <summary>
        /// Notifies on every assignment, even when the value does not change; the same holds for
        /// IsiVuSensor.
        /// </summary>
        public bool IsVESensor
        { 
            get { return _isVESensor;  }
            set { _isVESensor = value; NotifyPropertyChanged("IsVESensor");}
        }

        public bool IsiVuSensor
        {
            get { return _isiVuSensor; }
            set { _isiVuSensor = value; NotifyPropertyChanged("IsiVuSensor"); }
        }

        /// <summary>
        /// Maps the last reply's DeviceType to a subdirectory name by substring. TG/RG, TB/RB and
        /// TC/RC are tested in that order, and the first match wins. An empty string is returned
        /// when there is no reply, the type is empty, or nothing matches; for example, a type
        /// containing "RB" gives "iVu BCR".
        /// </summary>
        public string GetDeviceTypeDir()
        {
            string deviceDir = string.Empty;

            if (LastReplyPacket != null)
            {
                var deviceName = LastReplyPacket.DeviceType;

                if (!string.IsNullOrEmpty(deviceName))
                {
                    if (deviceName.Contains("TG") || deviceName.Contains("RG"))
                    {
                        deviceDir = "iVu";
                    }
                    else if (deviceName.Contains("TB") || deviceName.Contains("RB"))
                    {
                        deviceDir = "iVu BCR";
                    }
                    else if (deviceName.Contains("TC") || deviceName.Contains("RC"))
                    {
                        deviceDir = "iVu Color";
                    }
                }
            }

            return deviceDir;
        }
    }
}
