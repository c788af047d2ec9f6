/*
 * Holds a client-side copy of a device's binary status block and decodes it from a BinaryReader in
 * FromStream, which accepts blocks of 328, 836 or 872 bytes. Most decoded values go through a
 * private setter that raises INotifyPropertyChanged only when the value differs, so bound views
 * refresh just the fields that moved between polls. Later sections of the block (calibration
 * state, inspection trend, CRCs and uptime) are read or skipped based on the HeaderVersion and
 * SizeBytes values found in the data itself. State kept between calls, namely the last trend
 * change count, the last accepted custom-string write marker and the previous slot and CRC,
 * decides whether trend entries are reloaded, the custom string is published and
 * ActiveInspectionCRCChanged is raised. Reset zeroes most scalar values and those markers.
 */
using System;
using System.ComponentModel;

namespace BelveTor.Model.Common
{
  /// <summary>
  /// There is no locking: FromStream writes fields and raises PropertyChanged and
  /// ActiveInspectionCRCChanged on whatever thread calls it, so subscribers run on that thread.
  /// </summary>
  public class DeviceStatus:INotifyPropertyChanged
  {        
    #region Enums
    /// <summary>
    /// FTPConnectionStatus holds this value as a raw ushort, so cast it to this type to compare.
    /// The gap before CLIENT_SHUTTING_DOWN = 20 means a raw value from 7 to 19 matches no named
    /// member.
    /// </summary>
    public enum FTPConnectionStatusType
    {
      INACTIVE = 0,
      CONNECTED = 1,
      CONNECTING = 2,
      LOGIN_FAILED_RETRYING = 3,
      LOGIN_FAILED = 4,
      CONNECTION_FAILED_RETRYING = 5,
      CONNECTION_FAILED = 6,
      CLIENT_SHUTTING_DOWN = 20
    }

    /// <summary>
    /// KickoffRequest is stored as a raw ushort read from the block, so cast it to this type to
    /// name it. A value inside a band but not listed, such as 13, is kept unchanged and simply has
    /// no member.
    /// </summary>
    public enum KickoffReasonType
    {
      KICK_OFF_REQUEST_DISABLED = 0, // reserved

      // 10-19 -> reboot or ip address change request from Discovery
      KICK_OFF_REQUEST_IP_REBOOTING_FROM_DISCOVERY = 10,

      // 11 -> restart device requested from onboard display
      KICK_OFF_REQUEST_IP_REBOOTING_FROM_ONBOARD_DISPLAY = 11, 

      // 12 -> restart device requested from industrials
      KICK_OFF_REQUEST_IP_REBOOTING_FROM_INDUSTRIALS = 12,

      // 20-29 -> ip address change (from Discovery)
      KICK_OFF_REQUEST_IP_ADDRESS_CHANGE_FROM_DISCOVERY = 20,

      // 21 -> ip address change via onboard display
      KICK_OFF_REQUEST_IP_ADDRESS_CHANGE_FROM_ONBOARD_DISPLAY = 21, 

      // 22 -> ip address change from industrial
      KICK_OFF_REQUEST_IP_ADDRESS_CHANGE_FROM_INDUSTRIALS = 22,

      // 30-39 -> relay from remote gui events
      KICK_OFF_REQUEST_FROM_REMOTE_GUI_FORCED = 30, 
      KICK_OFF_REQUEST_FROM_REMOTE_GUI_CREDENTIALS = 31,

      // 40-49 -> relay from onboard display
      KICK_OFF_REQUEST_FROM_ONBOARD_DISPLAY = 40,
      KICK_OFF_REQUEST_REBOOT_FROM_USER = 41,

      // 45 -> from the command channel command
      KICK_OFF_REQUEST_FROM_COMMAND_CHANNEL = 45,

      // 50 -> firmware update reboot (from network stack)
      KICK_OFF_REQUEST_FW_UPDATE_REBOOTING = 50,

      // 60-67 -> requests that the live status service reports by name
      KICKOFF_INSPECTION_DIRECTORY = 60,
      KICKOFF_LOG_FULL = 61,
      KICKOFF_PERIODIC_LIVE = 62,
      KICKOFF_PERIODIC_LIVE_FAIL = 63,
      KICKOFF_PERIODIC_LIVE_PASS = 64,
      KICKOFF_PRODUCT_CHANGE = 65,
      KICKOFF_PERIODIC_RESULTS_SENDING = 66,
      KICKOFF_MANUAL_TEACH = 67,
    }

  ;
    /// <summary>
    /// CalibrationState is a uint, so compare it against these members after a cast. The members
    /// group by hex range: 0x10 to 0x12 for edit mode, 0x100 to 0x103 for preview mode, 0x110 to
    /// 0x119 and 0x121 to 0x123 for named failures, 0x200 and 0x201 for map failures, 0x1000 and
    /// 0x1001 for abort, and 0x1100 and 0x1101 for calibrate. For example, a raw 0x113 reads as
    /// CALIBRATION_STATE_ON_FAILED_NOT_ENOUGH_POINTS.
    /// </summary>
    [BelveTor.Languages.ExpectTranslationAttribute()]
    public enum SensorCalibrationState
    {
      CALIBRATION_STATE_INACTIVE = 0x00,
      CALIBRATION_STATE_ON_EDIT_MODE = 0x10,
      CALIBRATION_STATE_ON_EDIT_MODE_INPROGRESS = 0x11,
      CALIBRATION_STATE_ON_EDIT_MODE_FAILED = 0x12,

      CALIBRATION_STATE_ON_PREVIEW_MODE_STARTED = 0x100,
      CALIBRATION_STATE_ON_PREVIEW_MODE_INPROGRESS = 0x101,
      CALIBRATION_STATE_ON_PREVIEW_MODE_SUCCESS = 0x102,
      CALIBRATION_STATE_ON_PREVIEW_MODE_FAILED = 0x103,
      CALIBRATION_STATE_ON_FAILED_UNKNOWN = 0x110,
      CALIBRATION_STATE_ON_FAILED_POINTS_COLINEAR = 0x111,
      CALIBRATION_STATE_ON_FAILED_COVERAGE = 0x112,
      CALIBRATION_STATE_ON_FAILED_NOT_ENOUGH_POINTS = 0x113,
      CALIBRATION_STATE_ON_FAILED_CANNOT_DETECT_ORG = 0x114,
      CALIBRATION_STATE_ON_FAILED_ERR_EXCEEDS_LIMIT = 0x115,
      CALIBRATION_STATE_ON_FAILED_ERR_EXCEEDS_NOPOINTS = 0x116,
      CALIBRATION_STATE_ON_FAILED_BAD_FIT = 0x117,
      CALIBRATION_STATE_ON_FAILED_DUPLICATED_IMG_POINTS = 0x118,
      CALIBRATION_STATE_ON_FAILED_DUPLICATED_RWC_POINTS = 0x119,

      CALIBRATION_STATE_ON_FAILED_NO_CALIBRATION_TO_APPLY = 0x121,
      CALIBRATION_STATE_ON_FAILED_CANNOT_COMPUTE_ANGLE = 0x122,
      CALIBRATION_STATE_ON_FAILED_SCALEDVALUE_OUT_OF_RANGE = 0x123,

      CALIBRATION_STATE_ON_FAILED_CANNOT_COMPUTE_MAP = 0x200,
      CALIBRATION_STATE_ON_FAILED_CANNOT_APPLY_MAP = 0x201,

      CALIBRATION_STATE_ON_CALIBRATE_MODE_INPROGRESS = 0x1100,
      CALIBRATION_STATE_ON_CALIBRATE_MODE_FAILED = 0x1101,
      
      CALIBRATION_STATE_ON_ABORT_MODE_INPROGRESS = 0x1000,
      CALIBRATION_STATE_ON_ABORT_MODE_FAILED = 0x1001,
    }
    #endregion Enums

    #region Fields
    /// <summary>
    /// The fields follow the order in which FromStream reads the block, but FromStream's sequence
    /// of reads is what actually defines the byte layout.
    /// </summary>
    private ushort _HeaderVersion;
    private ushort _SizeBytes;
    private uint _TotalPassed;
    private uint _TotalFailed;
    private uint _TotalMissedTriggers;
    private uint _TotalCapturesLogs;
    private uint _InspectionDirectoryChangeCount;
    private ushort _ReadyState;
    private ushort _SystemErrorState;
    private ushort _OnlineState;
    private ushort _TriggerLevelState;
    private ushort _ActivateInspectionPending;
    private ushort _TotalDiscreteIOs;
    /// <summary>
    /// Holds sixteen entries, matching the 16-iteration loop in FromStream that writes elements in
    /// place. A shorter array would throw IndexOutOfRangeException during the read.
    /// </summary>
    private ushort[] _DiscreteIOStates = new ushort[16];
    private uint _SerialPortStatus;
    private ushort _TXBufferByteCount;
    /// <summary>
    /// Holds 30 bytes, filled in place by a 30-iteration loop. The RX buffer below works the same
    /// way.
    /// </summary>
    private byte[] _TXLatestBytes = new byte[30];
    private ushort _RXBufferByteCount;
    private byte[] _RXLatestBytes = new byte[30];
    private ushort _EthernetLinkState;
    private ushort _EthernetInfoState;
    private uint _EthernetTotalPacketsSent;
    private uint _EthernetTotalPacketsReceived;
    private uint _EthernetTotalPacketsReTransmitted;
    private uint _EthernetTotalBytesSent;
    private uint _EthernetTotalBytesReceived;
    private uint _EthernetTotalBytesReTransmitted;
    private uint _ClientIPAddressRemoteGUIAddress;
    private uint _ClientIPAddressCommandChannel;
    private uint _ClientIPAddressImageExport;
    private uint _ClientIPAddressDataExport;
    private uint _ClientIPAddressIndustrialEthernet;
    private uint _ClientIPAddressReserved1;
    private uint _ClientIPAddressReserved2;
    private uint _ClientIPAddressReserved3;
    private uint _ClientIPAddressReserved4;
    private uint _LiveInspectionsStarted;
    private uint _LiveInspectionsFinished;
    private ushort _RemoteTeachLatched;
    private ushort _UntriggeredChangesPending;
    private ushort _UntriggeredInspectionPending;
    /// <summary>
    /// This is the raw kickoff reason. Values are meant to be read through KickoffReasonType.
    /// </summary>
    private ushort _KickoffRequest;
    private uint _SystemErrorCode;
    private uint _ActiveFrameNumber;
    private float _InspectionRatePerSecond;
    private uint _ActiveInspectionSlotNumber;
    private uint _ActiveInspectionCRC;
    private ushort _InspectionLogFull;
    private ushort _InspectionLogCaptureLimitLow;
    private ushort _InspectionLogCaptureLimitMedium;
    private ushort _InspectionLogCaptureLimitHigh;
    private ushort _InspectionLogCaptureLimitMaximum;
    /// <summary>
    /// _Reserved1 is only ever cleared by Reset. FromStream reads and discards the matching 2-byte
    /// word so that later offsets stay aligned.
    /// </summary>
    private ushort _Reserved1;
    private uint _InspectionLogIncomingQueueSizeBytes;
    private uint _InspectionLogPublishQueueSizeBytes;
    private uint _Camera1AutoExposureStatus;
    private ushort _TrainingPatternPending;
    private ushort _ApplyingChangesPending;
    private ushort _FTPConnectionStatus;
    /// <summary>
    /// _IECustomStringWriteStart and _IECustomStringWriteEnd sit on either side of the 52 pending
    /// bytes in the block. They are stored directly rather than through properties, so changing
    /// them raises no notification.
    /// </summary>
    private ushort _IECustomStringWriteStart;
    /// <summary>
    /// This starting 52-byte array is replaced on each FromStream call by the new array that
    /// ReadBytes returns.
    /// </summary>
    private byte[] _IECustomStringPending = new byte[52];
    private ushort _IECustomStringWriteEnd;
    private ushort _Reserved2;
    /// <summary>
    /// Assigned only when HeaderVersion is 5 or later. Older blocks leave the value it held before.
    /// </summary>
    private uint _CalibrationState;
    /// <summary>
    /// This is the last trend change count that was accepted. An incoming count must be greater
    /// than it before new entries are read.
    /// </summary>
    private uint _InspectionTrendChangeCount;
    private uint _InspectionTrendEntryCount;
    /// <summary>
    /// Holds 500 bytes, the same length FromStream reads or skips for trend entries. The bytes are
    /// kept raw and nothing in this class parses them.
    /// </summary>
    private byte[] _InspectionTrendEntries = new byte[500];
    /// <summary>
    /// Its Length (52) sets how many bytes FromStream reads for the pending custom string, so
    /// resizing it shifts every later offset in the block.
    /// </summary>
    private byte[] _IndustrialProtocolCustomString = new byte[52];



    /// <summary>
    /// These four CRCs are filled only from blocks whose HeaderVersion is 4 or more and whose
    /// SizeBytes is at least 872.
    /// </summary>
    private uint _liveGlobalCRC;
    private uint _liveInspectionCRC;
    private uint _lastTriggeredGlobalCRC;
    private uint _lastTriggeredInspectionCRC;
    /// <summary>
    /// The tick count and divisor are stored as the raw 64-bit values read from the block. This
    /// class never combines them.
    /// </summary>
    private ulong _deviceUpTimeTicks;
    private ulong _deviceUpTimeDivisor;
    private uint _deviceHourCount;

    //constants
    public static readonly int STRUCTURE_SIZE_BYTES_VERSION_1 = 328;//before inspection trend
    /// <summary>
    /// VERSION_2 is 328 + 4 + 4 + 500 = 836 bytes: the base block, a trend change count, an entry
    /// count and 500 trend bytes. There is no size constant for version 3; FromStream reads the
    /// trend when HeaderVersion is 3 or more and SizeBytes reaches this size.
    /// </summary>
    public static readonly int STRUCTURE_SIZE_BYTES_VERSION_2 = STRUCTURE_SIZE_BYTES_VERSION_1 + 4 + 4 + 500;//before added crc info
    /// <summary>
    /// Works out to 836 + 16 + 20 = 872 bytes, where the 16 bytes are four 32-bit CRCs.
    /// </summary>
    public static readonly int STRUCTURE_SIZE_BYTES_VERSION_4 = STRUCTURE_SIZE_BYTES_VERSION_2 + 16 + 20;//20 bytes are the 64bit uptime ticks and divisor, and one uint32 for the hour count
    /// <summary>
    /// Holds the write-start marker of the last custom string that was published. A repeated marker
    /// in later polls is ignored, so the same string is not published twice.
    /// </summary>
    private ushort _IECustomStringWriteStartPrevious;


    #endregion Fields

    #region Events
    /// <summary>
    /// Raised at the end of FromStream when the active inspection CRC changes while the slot number
    /// stays the same. A change of slot, with or without a CRC change, does not raise it.
    /// </summary>
    public event EventHandler ActiveInspectionCRCChanged;
    #endregion Events

    #region PropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Copies the delegate to a local first, so a handler removed on another thread between the
    /// null check and the call cannot cause a NullReferenceException.
    /// </summary>
    protected void FirePropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion PropertyChanged

    #region ConstructorsDestructors
    public DeviceStatus()
    {
      // Nothing to do...
    }
    #endregion ConstructorsDestructors

    #region PropertyGetters
    /// <summary>
    /// An alias of HeaderVersion over the same field. Its setter raises the change under the name
    /// "HeaderVersion", so a binding to "version" gets no notification by its own name.
    /// </summary>
    public ushort version
    {
      get { return _HeaderVersion; }
      private set
      {
        if (_HeaderVersion != value)
        {
          _HeaderVersion = value;
          FirePropertyChanged("HeaderVersion");
        }
      }
    }

    public ushort HeaderVersion
    {
      get { return _HeaderVersion; }
      private set 
      {
        if (_HeaderVersion != value)
        {
          _HeaderVersion = value;
          FirePropertyChanged("HeaderVersion");
        }
      }      
    }

    /// <summary>
    /// SizeBytes is the size the block reports for itself. FromStream compares this value, not its
    /// streamLengthBytes argument, against the version sizes to decide whether the trend and CRC
    /// sections are present.
    /// </summary>
    public ushort SizeBytes
    {
      get { return _SizeBytes; }
      private set 
      {
        if (_SizeBytes != value)
        {
          _SizeBytes = value;
          FirePropertyChanged("SizeBytes");
        }
      }
    }

    public uint TotalPassed
    {
      get { return _TotalPassed; }
      private set 
      {
        if (_TotalPassed != value)
        {
          _TotalPassed = value;
          FirePropertyChanged("TotalPassed");
        }
      }
    }

    public uint TotalFailed
    {
      get { return _TotalFailed; }
      private set
      {
        if (_TotalFailed != value)
        {
          _TotalFailed = value;
          FirePropertyChanged("TotalFailed");
        }
      }
    }

    public uint TotalMissedTriggers
    {
      get { return _TotalMissedTriggers; }
      private set
      {
        if (_TotalMissedTriggers != value)
        {
          _TotalMissedTriggers = value;
          FirePropertyChanged("TotalMissedTriggers");
        }
      }
    }

    public uint TotalCapturesLogs
    {
      get { return _TotalCapturesLogs; }
      private set
      {
        if (_TotalCapturesLogs != value)
        {
          _TotalCapturesLogs = value;
          FirePropertyChanged("TotalCapturesLogs");
        }
      }
    }

    public uint InspectionDirectoryChangeCount
    {
      get { return _InspectionDirectoryChangeCount; }
      private set
      {
        if (_InspectionDirectoryChangeCount != value)
        {
          _InspectionDirectoryChangeCount = value;
          FirePropertyChanged("InspectionDirectoryChangeCount");
        }
      }
    }

    public ushort ReadyState
    {
      get { return _ReadyState; }
      private set
      {
        if (_ReadyState != value)
        {
          _ReadyState = value;
          FirePropertyChanged("ReadyState");
        }
      }
    }

    public ushort SystemErrorState
    {
      get { return _SystemErrorState; }
      private set
      {
        if (_SystemErrorState != value)
        {
          _SystemErrorState = value;
          FirePropertyChanged("SystemErrorState");
        }
      }
    }

    public ushort OnlineState
    {
      get { return _OnlineState; }
      private set
      {
        if (_OnlineState != value)
        {
          _OnlineState = value;
          FirePropertyChanged("OnlineState");
        }
      }
    }

    public ushort TriggerLevelState
    {
      get { return _TriggerLevelState; }
      private set
      {
        if (_TriggerLevelState != value)
        {
          _TriggerLevelState = value;
          FirePropertyChanged("TriggerLevelState");
        }
      }
    }

    public ushort ActivateInspectionPending
    {
      get { return _ActivateInspectionPending; }
      private set
      {
        if (_ActivateInspectionPending != value)
        {
          _ActivateInspectionPending = value;
          FirePropertyChanged("ActivateInspectionPending");
        }
      }
    }

    /// <summary>
    /// This is the count the device reports. DiscreteIOStates still always holds and reads 16
    /// entries.
    /// </summary>
    public ushort TotalDiscreteIOs
    {
      get { return _TotalDiscreteIOs; }
      private set
      {
        if (_TotalDiscreteIOs != value)
        {
          _TotalDiscreteIOs = value;
          FirePropertyChanged("TotalDiscreteIOs");
        }
      }
    }

    /// <summary>
    /// The setter compares references, and FromStream writes elements straight into this array.
    /// Changes to individual IO states therefore raise no PropertyChanged.
    /// </summary>
    public ushort[] DiscreteIOStates
    {
      get { return _DiscreteIOStates; }
      private set
      {
        if (_DiscreteIOStates != value)
        {
          _DiscreteIOStates = value;
          FirePropertyChanged("DiscreteIOStates");
        }
      }
    }

    public uint SerialPortStatus
    {
      get { return _SerialPortStatus; }
      private set
      {
        if (_SerialPortStatus != value)
        {
          _SerialPortStatus = value;
          FirePropertyChanged("SerialPortStatus");
        }
      }
    }

    public ushort TXBufferByteCount
    {
      get { return _TXBufferByteCount; }
      private set
      {
        if (_TXBufferByteCount != value)
        {
          _TXBufferByteCount = value;
          FirePropertyChanged("TXBufferByteCount");
        }
      }
    }

    /// <summary>
    /// Works the same as DiscreteIOStates: the array is filled element by element, so no
    /// notification fires when its bytes change.
    /// </summary>
    public byte[] TXLatestBytes
    {
      get { return _TXLatestBytes; }
      private set
      {
        if (_TXLatestBytes != value)
        {
          _TXLatestBytes = value;
          FirePropertyChanged("TXLatestBytes");
        }
      }
    }

    public ushort RXBufferByteCount
    {
      get { return _RXBufferByteCount; }
      private set
      {
        if (_RXBufferByteCount != value)
        {
          _RXBufferByteCount = value;
          FirePropertyChanged("RXBufferByteCount");
        }
      }
    }

    public byte[] RXLatestBytes
    {
      get { return _RXLatestBytes; }
      private set
      {
        if (_RXLatestBytes != value)
        {
          _RXLatestBytes = value;
          FirePropertyChanged("RXLatestBytes");
        }
      }
    }

    public ushort EthernetLinkState
    {
      get { return _EthernetLinkState; }
      private set
      {
        if (_EthernetLinkState != value)
        {
          _EthernetLinkState = value;
          FirePropertyChanged("EthernetLinkState");
        }
      }
    }

    public ushort EthernetInfoState
    {
      get { return _EthernetInfoState; }
      private set
      {
        if (_EthernetInfoState != value)
        {
          _EthernetInfoState = value;
          FirePropertyChanged("EthernetInfoState");
        }
      }
    }

    public uint EthernetTotalPacketsSent
    {
      get { return _EthernetTotalPacketsSent; }
      private set
      {
        if (_EthernetTotalPacketsSent != value)
        {
          _EthernetTotalPacketsSent = value;
          FirePropertyChanged("EthernetTotalPacketsSent");
        }
      }
    }

    public uint EthernetTotalPacketsReceived
    {
      get { return _EthernetTotalPacketsReceived; }
      private set
      {
        if (_EthernetTotalPacketsReceived != value)
        {
          _EthernetTotalPacketsReceived = value;
          FirePropertyChanged("EthernetTotalPacketsReceived");
        }
      }
    }

    public uint EthernetTotalPacketsReTransmitted
    {
      get { return _EthernetTotalPacketsReTransmitted; }
      private set
      {
        if (_EthernetTotalPacketsReTransmitted != value)
        {
          _EthernetTotalPacketsReTransmitted = value;
          FirePropertyChanged("EthernetTotalPacketsReTransmitted");
        }
      }
    }

    public uint EthernetTotalBytesSent
    {
      get { return _EthernetTotalBytesSent; }
      private set
      {
        if (_EthernetTotalBytesSent != value)
        {
          _EthernetTotalBytesSent = value;
          FirePropertyChanged("EthernetTotalBytesSent");
        }
      }
    }

    public uint EthernetTotalBytesReceived
    {
      get { return _EthernetTotalBytesReceived; }
      private set
      {
        if (_EthernetTotalBytesReceived != value)
        {
          _EthernetTotalBytesReceived = value;
          FirePropertyChanged("EthernetTotalBytesReceived");
        }
      }
    }

    public uint EthernetTotalBytesReTransmitted
    {
      get { return _EthernetTotalBytesReTransmitted; }
      private set
      {
        if (_EthernetTotalBytesReTransmitted != value)
        {
          _EthernetTotalBytesReTransmitted = value;
          FirePropertyChanged("EthernetTotalBytesReTransmitted");
        }
      }
    }

    /// <summary>
    /// Each address is kept as the raw 32-bit word read from the block. No conversion to an address
    /// type or byte-order handling happens here.
    /// </summary>
    public uint ClientIPAddressRemoteGUIAddress
    {
      get { return _ClientIPAddressRemoteGUIAddress; }
      private set
      {
        if (_ClientIPAddressRemoteGUIAddress != value)
        {
          _ClientIPAddressRemoteGUIAddress = value;
          FirePropertyChanged("ClientIPAddressRemoteGUIAddress");
        }
      }
    }

    public uint ClientIPAddressCommandChannel
    {
      get { return _ClientIPAddressCommandChannel; }
      private set
      {
        if (_ClientIPAddressCommandChannel != value)
        {
          _ClientIPAddressCommandChannel = value;
          FirePropertyChanged("ClientIPAddressCommandChannel");
        }
      }
    }

    public uint ClientIPAddressImageExport
    {
      get { return _ClientIPAddressImageExport; }
      private set
      {
        if (_ClientIPAddressImageExport != value)
        {
          _ClientIPAddressImageExport = value;
          FirePropertyChanged("ClientIPAddressImageExport");
        }
      }
    }

    public uint ClientIPAddressDataExport
    {
      get { return _ClientIPAddressDataExport; }
      private set
      {
        if (_ClientIPAddressDataExport != value)
        {
          _ClientIPAddressDataExport = value;
          FirePropertyChanged("ClientIPAddressDataExport");
        }
      }
    }

    public uint ClientIPAddressIndustrialEthernet
    {
      get { return _ClientIPAddressIndustrialEthernet; }
      private set
      {
        if (_ClientIPAddressIndustrialEthernet != value)
        {
          _ClientIPAddressIndustrialEthernet = value;
          FirePropertyChanged("ClientIPAddressIndustrialEthernet");
        }
      }
    }

    public uint ClientIPAddressReserved1
    {
      get { return _ClientIPAddressReserved1; }
      private set
      {
        if (_ClientIPAddressReserved1 != value)
        {
          _ClientIPAddressReserved1 = value;
          FirePropertyChanged("ClientIPAddressReserved1");
        }
      }
    }

    public uint ClientIPAddressReserved2
    {
      get { return _ClientIPAddressReserved2; }
      private set
      {
        if (_ClientIPAddressReserved2 != value)
        {
          _ClientIPAddressReserved2 = value;
          FirePropertyChanged("ClientIPAddressReserved2");
        }
      }
    }

    public uint ClientIPAddressReserved3
    {
      get { return _ClientIPAddressReserved3; }
      private set
      {
        if (_ClientIPAddressReserved3 != value)
        {
          _ClientIPAddressReserved3 = value;
          FirePropertyChanged("ClientIPAddressReserved3");
        }
      }
    }

    public uint ClientIPAddressReserved4
    {
      get { return _ClientIPAddressReserved4; }
      private set
      {
        if (_ClientIPAddressReserved4 != value)
        {
          _ClientIPAddressReserved4 = value;
          FirePropertyChanged("ClientIPAddressReserved4");
        }
      }
    }

    public uint LiveInspectionsStarted
    {
      get { return _LiveInspectionsStarted; }
      private set
      {
        if (_LiveInspectionsStarted != value)
        {
          _LiveInspectionsStarted = value;
          FirePropertyChanged("LiveInspectionsStarted");
        }
      }
    }

    public uint LiveInspectionsFinished
    {
      get { return _LiveInspectionsFinished; }
      private set
      {
        if (_LiveInspectionsFinished != value)
        {
          _LiveInspectionsFinished = value;
          FirePropertyChanged("LiveInspectionsFinished");
        }
      }
    }

    public ushort RemoteTeachLatched
    {
      get { return _RemoteTeachLatched; }
      private set
      {
        if (_RemoteTeachLatched != value)
        {
          _RemoteTeachLatched = value;
          FirePropertyChanged("RemoteTeachLatched");
        }
      }
    }

    public ushort UntriggeredChangesPending
    {
      get { return _UntriggeredChangesPending; }
      private set
      {
        if (_UntriggeredChangesPending != value)
        {
          _UntriggeredChangesPending = value;
          FirePropertyChanged("UntriggeredChangesPending");
        }
      }
    }

    public ushort UntriggeredInspectionPending
    {
      get { return _UntriggeredInspectionPending; }
      private set
      {
        if (_UntriggeredInspectionPending != value)
        {
          _UntriggeredInspectionPending = value;
          FirePropertyChanged("UntriggeredInspectionPending");
        }
      }
    }

    public ushort KickoffRequest
    {
      get { return _KickoffRequest; }
      private set
      {
        if (_KickoffRequest != value)
        {
          _KickoffRequest = value;
          FirePropertyChanged("KickoffRequest");
        }
      }
    }

    public uint SystemErrorCode
    {
      get { return _SystemErrorCode; }
      private set
      {
        if (_SystemErrorCode != value)
        {
          _SystemErrorCode = value;
          FirePropertyChanged("SystemErrorCode");
        }
      }
    }

    public uint ActiveFrameNumber
    {
      get { return _ActiveFrameNumber; }
      private set
      {
        if (_ActiveFrameNumber != value)
        {
          _ActiveFrameNumber = value;
          FirePropertyChanged("ActiveFrameNumber");
        }
      }
    }

    public float InspectionRatePerSecond
    {
      get { return _InspectionRatePerSecond; }
      private set
      {
        if (_InspectionRatePerSecond != value)
        {
          _InspectionRatePerSecond = value;
          FirePropertyChanged("InspectionRatePerSecond");
        }
      }
    }

    public uint ActiveInspectionSlotNumber
    {
      get { return _ActiveInspectionSlotNumber; }
      private set
      {
        if (_ActiveInspectionSlotNumber != value)
        {
          _ActiveInspectionSlotNumber = value;
          FirePropertyChanged("ActiveInspectionSlotNumber");
        }
      }
    }

    /// <summary>
    /// FromStream saves this value before reading and compares it afterwards to decide whether to
    /// raise ActiveInspectionCRCChanged.
    /// </summary>
    public uint ActiveInspectionCRC
    {
      get { return _ActiveInspectionCRC; }
      private set 
      {
        if (_ActiveInspectionCRC != value)
        {
          _ActiveInspectionCRC = value;
          FirePropertyChanged("ActiveInspectionCRC");
        }
      }
    }

    public ushort InspectionLogFull
    {
      get { return _InspectionLogFull; }
      private set
      {
        if (_InspectionLogFull != value)
        {
          _InspectionLogFull = value;
          FirePropertyChanged("InspectionLogFull");
        }
      }
    }

    public ushort InspectionLogCaptureLimitLow
    {
      get { return _InspectionLogCaptureLimitLow; }
      private set
      {
        if (_InspectionLogCaptureLimitLow != value)
        {
          _InspectionLogCaptureLimitLow = value;
          FirePropertyChanged("InspectionLogCaptureLimitLow");
        }
      }
    }

    public ushort InspectionLogCaptureLimitMedium
    {
      get { return _InspectionLogCaptureLimitMedium; }
      private set
      {
        if (_InspectionLogCaptureLimitMedium != value)
        {
          _InspectionLogCaptureLimitMedium = value;
          FirePropertyChanged("InspectionLogCaptureLimitMedium");
        }
      }
    }

    public ushort InspectionLogCaptureLimitHigh
    {
      get { return _InspectionLogCaptureLimitHigh; }
      private set
      {
        if (_InspectionLogCaptureLimitHigh != value)
        {
          _InspectionLogCaptureLimitHigh = value;
          FirePropertyChanged("InspectionLogCaptureLimitHigh");
        }
      }
    }

    public ushort InspectionLogCaptureLimitMaximum
    {
      get { return _InspectionLogCaptureLimitMaximum; }
      private set
      {
        if (_InspectionLogCaptureLimitMaximum != value)
        {
          _InspectionLogCaptureLimitMaximum = value;
          FirePropertyChanged("InspectionLogCaptureLimitMaximum");
        }
      }
    }

    public uint InspectionLogIncomingQueueSizeBytes
    {
      get { return _InspectionLogIncomingQueueSizeBytes; }
      private set
      {
        if (_InspectionLogIncomingQueueSizeBytes != value)
        {
          _InspectionLogIncomingQueueSizeBytes = value;
          FirePropertyChanged("InspectionLogIncomingQueueSizeBytes");
        }
      }
    }

    public uint InspectionLogPublishQueueSizeBytes
    {
      get { return _InspectionLogPublishQueueSizeBytes; }
      private set
      {
        if (_InspectionLogPublishQueueSizeBytes != value)
        {
          _InspectionLogPublishQueueSizeBytes = value;
          FirePropertyChanged("InspectionLogPublishQueueSizeBytes");
        }
      }
    }

    public uint Camera1AutoExposureStatus
    {
      get { return _Camera1AutoExposureStatus; }
      private set
      {
        if (_Camera1AutoExposureStatus != value)
        {
          _Camera1AutoExposureStatus = value;
          FirePropertyChanged("Camera1AutoExposureStatus");
        }
      }
    }

    public ushort TrainingPatternPending
    {
      get { return _TrainingPatternPending; }
      private set
      {
        if (_TrainingPatternPending != value)
        {
          _TrainingPatternPending = value;
          FirePropertyChanged("TrainingPatternPending");
        }
      }
    }

    public ushort ApplyingChangesPending
    {
      get { return _ApplyingChangesPending; }
      private set
      {
        if (_ApplyingChangesPending != value)
        {
          _ApplyingChangesPending = value;
          FirePropertyChanged("ApplyingChangesPending");
        }
      }
    }

    /// <summary>
    /// True when the header version is 3 or more. FromStream also requires SizeBytes of at least
    /// 836 before it reads trend data.
    /// </summary>
    public bool SupportsLiveInspectionTrend
    {
      get { return _HeaderVersion >= 3; }
    }

    public uint InspectionTrendChangeCount
    {
      get { return _InspectionTrendChangeCount; }
      private set
      {
        if (_InspectionTrendChangeCount != value)
        {
          _InspectionTrendChangeCount = value;
          FirePropertyChanged("InspectionTrendChangeCount");
        }
      }
    }

    /// <summary>
    /// Read-only. It is set from the block only when a larger trend change count arrives, and Reset
    /// does not clear it.
    /// </summary>
    public uint InspectionTrendEntryCount
    {
      get { return _InspectionTrendEntryCount; }
    }

    /// <summary>
    /// Returns the internal 500-byte buffer itself. FromStream overwrites its contents in place, so
    /// a caller that keeps the reference sees later updates.
    /// </summary>
    public byte[] InspectionTrendEntries
    {
      get { return _InspectionTrendEntries; }
    }

    /// <summary>
    /// A raw ushort whose values line up with FTPConnectionStatusType.
    /// </summary>
    public ushort FTPConnectionStatus
    {
      get { return _FTPConnectionStatus; }
      private set
      {
        if (_FTPConnectionStatus != value)
        {
          _FTPConnectionStatus = value;
          FirePropertyChanged("FTPConnectionStatus");
        }
      }
    }
    
    /// <summary>
    /// Set only by FromStream's custom-string check. Each publish assigns a freshly read array, so
    /// the reference comparison in the setter passes and PropertyChanged fires.
    /// </summary>
    public byte[] IndustrialProtocolCustomString
    {
      get { return _IndustrialProtocolCustomString; }
      private set
      {
        if (_IndustrialProtocolCustomString != value)
        {
          _IndustrialProtocolCustomString = value;
          FirePropertyChanged("IndustrialProtocolCustomString");
        }
      }
    }

    /// <summary>
    /// Like the other CRC and uptime properties, this keeps its previous value when a block is
    /// older than version 4 or shorter than 872 bytes.
    /// </summary>
    public uint LiveGlobalCRC
    {
      get
      {
        return _liveGlobalCRC;
      }
      private set
      {
        if (_liveGlobalCRC != value)
        {
          _liveGlobalCRC = value;
          FirePropertyChanged("LiveGlobalCRC");
        }
      }
    }

    public uint LiveInspectionCRC
    {
      get
      {
        return _liveInspectionCRC;
      }
      private set
      {
        if (_liveInspectionCRC != value)
        {
          _liveInspectionCRC = value;
          FirePropertyChanged("LiveInspectionCRC");
        }
      }
    }

    public uint LastTriggeredGlobalCRC
    {
      get
      {
        return _lastTriggeredGlobalCRC;
      }
      private set
      {
        if (_lastTriggeredGlobalCRC != value)
        {
          _lastTriggeredGlobalCRC = value;
          FirePropertyChanged("LastTriggeredGlobalCRC");
        }
      }
    }

    public uint LastTriggeredInspectionCRC
    {
      get
      {
        return _lastTriggeredInspectionCRC;
      }
      private set
      {
        if (_lastTriggeredInspectionCRC != value)
        {
          _lastTriggeredInspectionCRC = value;
          FirePropertyChanged("LastTriggeredInspectionCRC");
        }
      }
    }

    public ulong DeviceUpTimeTicks
    {
      get
      {
        return _deviceUpTimeTicks;
      }
      private set
      {
        if (_deviceUpTimeTicks != value)
        {
          _deviceUpTimeTicks = value;
          FirePropertyChanged("DeviceUpTimeTicks");
        }
      }
    }

    public ulong DeviceUpTimeDivisor
    {
      get
      {
        return _deviceUpTimeDivisor;
      }
      private set
      {
        if (_deviceUpTimeDivisor != value)
        {
          _deviceUpTimeDivisor = value;
          FirePropertyChanged("DeviceUpTimeDivisor");
        }
      }
    }

    public uint DeviceHourCount
    {
      get
      {
        return _deviceHourCount;
      }
      private set
      {
        if (_deviceHourCount != value)
        {
          _deviceHourCount = value;
          FirePropertyChanged("DeviceHourCount");
        }
      }
    }
    
    /// <summary>
    /// Note: Use the enum SensorCalibrationState for the meaning of the value.
    /// </summary>
    public uint CalibrationState
    {
      get
      {
        return _CalibrationState;
      }
      // Reset and FromStream both write _CalibrationState directly and bypass this setter, so no
      // PropertyChanged is raised for CalibrationState.
      private set
      {
        if (_CalibrationState != value)
        {
          _CalibrationState = value;
          FirePropertyChanged("CalibrationState");
        }
      }
    }

    #endregion PropertyGetters
    
    #region Methods
    /// <summary>
    /// Zeroes values mostly through the property setters, so subscribers get a PropertyChanged for
    /// each value that was nonzero. Fields written directly, such as the reserved words,
    /// custom-string markers, calibration state and trend change count, change without
    /// notification. Array contents and the trend entry count keep their values.
    /// </summary>
    public void Reset()
    {
      HeaderVersion = 0;
      SizeBytes = 0;
      TotalPassed = 0;
      TotalFailed = 0;
      TotalMissedTriggers = 0;
      TotalCapturesLogs = 0;
      InspectionDirectoryChangeCount = 0;
      ReadyState = 0;
      SystemErrorState = 0;
      OnlineState = 0;
      TriggerLevelState = 0;
      ActivateInspectionPending = 0;
      TotalDiscreteIOs = 0;
      SerialPortStatus = 0;
      TXBufferByteCount = 0;
      RXBufferByteCount = 0;
      EthernetLinkState = 0;
      EthernetInfoState = 0;
      EthernetTotalPacketsSent = 0;
      EthernetTotalPacketsReceived = 0;
      EthernetTotalPacketsReTransmitted = 0;
      EthernetTotalBytesSent = 0;
      EthernetTotalBytesReceived = 0;
      EthernetTotalBytesReTransmitted = 0;
      ClientIPAddressRemoteGUIAddress = 0;
      ClientIPAddressCommandChannel = 0;
      ClientIPAddressImageExport = 0;
      ClientIPAddressDataExport = 0;
      ClientIPAddressIndustrialEthernet = 0;
      ClientIPAddressReserved1 = 0;
      ClientIPAddressReserved2 = 0;
      ClientIPAddressReserved3 = 0;
      ClientIPAddressReserved4 = 0;
      LiveInspectionsStarted = 0;
      LiveInspectionsFinished = 0;
      RemoteTeachLatched = 0;
      UntriggeredChangesPending = 0;
      UntriggeredInspectionPending = 0;
      KickoffRequest = 0;
      SystemErrorCode = 0;
      ActiveFrameNumber = 0;
      InspectionRatePerSecond = 0.0f;
      ActiveInspectionSlotNumber = 0;
      ActiveInspectionCRC = 0;
      InspectionLogFull = 0;
      InspectionLogCaptureLimitLow = 0;
      InspectionLogCaptureLimitMedium = 0;
      InspectionLogCaptureLimitHigh = 0;
      InspectionLogCaptureLimitMaximum = 0;
      _Reserved1 = 0;
      InspectionLogIncomingQueueSizeBytes = 0;
      InspectionLogPublishQueueSizeBytes = 0;
      Camera1AutoExposureStatus = 0;
      TrainingPatternPending = 0;
      ApplyingChangesPending = 0;
      FTPConnectionStatus = 0;
      _IECustomStringWriteStart = 0;
      _IECustomStringWriteEnd = 0;
      _Reserved2 = 0;
      _CalibrationState = 0;
      LiveGlobalCRC = 0;
      LiveInspectionCRC = 0;
      LastTriggeredGlobalCRC = 0;
      LastTriggeredInspectionCRC = 0;
      DeviceUpTimeTicks = 0;
      DeviceUpTimeDivisor = 0;
      DeviceHourCount = 0;
      // Clearing these two markers lets the next FromStream accept any nonzero custom-string
      // marker and any nonzero trend count, even ones equal to those seen before the reset.
      _IECustomStringWriteStartPrevious = 0;
      _InspectionTrendChangeCount = 0;
    }

    /// <summary>
    /// Decodes one status block from binaryReader, which must be positioned at the block's start;
    /// BinaryReader reads multi-byte values little-endian. Returns false without reading when
    /// streamLengthBytes is not 328, 836 or 872, and true after reading otherwise. Beyond that
    /// check, the header's own HeaderVersion and SizeBytes decide how far reading goes. An
    /// EndOfStreamException from the reader is not caught here.
    /// </summary>
    public bool FromStream(System.IO.BinaryReader binaryReader, int streamLengthBytes)
    {
      int iCount = 0;

      // Only the length argument is checked at this point. For example, 836 passes and 600 is
      // rejected.
      if (streamLengthBytes != STRUCTURE_SIZE_BYTES_VERSION_1 && 
        streamLengthBytes != STRUCTURE_SIZE_BYTES_VERSION_2 &&
        streamLengthBytes != STRUCTURE_SIZE_BYTES_VERSION_4)
      {
        return false;//can't handle this data yet
      }

      // The slot and CRC are captured before the read overwrites them, for the
      // ActiveInspectionCRCChanged test at the end.
      uint slotNumber = ActiveInspectionSlotNumber;
      uint activeCRC = ActiveInspectionCRC;

      // The reads follow the device layout byte for byte, so inserting, removing or resizing any
      // read shifts every field after it.
      HeaderVersion = binaryReader.ReadUInt16();
      SizeBytes = binaryReader.ReadUInt16();
      TotalPassed = binaryReader.ReadUInt32();
      TotalFailed = binaryReader.ReadUInt32();
      TotalMissedTriggers = binaryReader.ReadUInt32();
      TotalCapturesLogs = binaryReader.ReadUInt32();
      InspectionDirectoryChangeCount = binaryReader.ReadUInt32();
      ReadyState = binaryReader.ReadUInt16();
      SystemErrorState = binaryReader.ReadUInt16();
      OnlineState = binaryReader.ReadUInt16();
      TriggerLevelState = binaryReader.ReadUInt16();
      ActivateInspectionPending = binaryReader.ReadUInt16();
      TotalDiscreteIOs = binaryReader.ReadUInt16();

      // Discrete IO (32 bytes)
      for (iCount = 0; iCount < 16; iCount++)
      {
        // Writes elements in place. All 16 are read whatever TotalDiscreteIOs says, which keeps
        // this section a fixed 32 bytes.
        DiscreteIOStates[iCount] = binaryReader.ReadUInt16();
      }

      // Starts at offset 68, after the 36-byte header and the 32 bytes of IO states.
      SerialPortStatus = binaryReader.ReadUInt32();
      TXBufferByteCount = binaryReader.ReadUInt16();
      for (iCount = 0; iCount < 30; iCount++)
      {
        // Always reads 30 bytes, regardless of TXBufferByteCount.
        TXLatestBytes[iCount] = binaryReader.ReadByte();
      }

      RXBufferByteCount = binaryReader.ReadUInt16();
      for (iCount = 0; iCount < 30; iCount++)
      {
        RXLatestBytes[iCount] = binaryReader.ReadByte();
      }

      // Starts at offset 136, which is 72 + 2 + 30 + 2 + 30.
      EthernetLinkState = binaryReader.ReadUInt16();
      EthernetInfoState = binaryReader.ReadUInt16();
      EthernetTotalPacketsSent = binaryReader.ReadUInt32();
      EthernetTotalPacketsReceived = binaryReader.ReadUInt32();
      EthernetTotalPacketsReTransmitted = binaryReader.ReadUInt32();
      EthernetTotalBytesSent = binaryReader.ReadUInt32();
      EthernetTotalBytesReceived = binaryReader.ReadUInt32();
      EthernetTotalBytesReTransmitted = binaryReader.ReadUInt32();
      // Starts at offset 164. Nine address words follow, taking 36 bytes.
      ClientIPAddressRemoteGUIAddress = binaryReader.ReadUInt32();
      ClientIPAddressCommandChannel = binaryReader.ReadUInt32();
      ClientIPAddressImageExport = binaryReader.ReadUInt32();
      ClientIPAddressDataExport = binaryReader.ReadUInt32();
      ClientIPAddressIndustrialEthernet = binaryReader.ReadUInt32();
      ClientIPAddressReserved1 = binaryReader.ReadUInt32();
      ClientIPAddressReserved2 = binaryReader.ReadUInt32();
      ClientIPAddressReserved3 = binaryReader.ReadUInt32();
      ClientIPAddressReserved4 = binaryReader.ReadUInt32();
      LiveInspectionsStarted = binaryReader.ReadUInt32();
      LiveInspectionsFinished = binaryReader.ReadUInt32();
      RemoteTeachLatched = binaryReader.ReadUInt16();
      UntriggeredChangesPending = binaryReader.ReadUInt16();
      UntriggeredInspectionPending = binaryReader.ReadUInt16();
      // The kickoff reason sits at offset 214, after four 2-byte flags that begin at 208.
      KickoffRequest = binaryReader.ReadUInt16();
      SystemErrorCode = binaryReader.ReadUInt32();
      ActiveFrameNumber = binaryReader.ReadUInt32();
      // ReadSingle decodes 4 bytes as an IEEE 754 single-precision float.
      InspectionRatePerSecond = binaryReader.ReadSingle();
      // The slot at offset 228 and the CRC at 232 are the values the ActiveInspectionCRCChanged
      // test compares.
      ActiveInspectionSlotNumber = binaryReader.ReadUInt32();
      ActiveInspectionCRC = binaryReader.ReadUInt32();
      InspectionLogFull = binaryReader.ReadUInt16();
      InspectionLogCaptureLimitLow = binaryReader.ReadUInt16();
      InspectionLogCaptureLimitMedium = binaryReader.ReadUInt16();
      InspectionLogCaptureLimitHigh = binaryReader.ReadUInt16();
      InspectionLogCaptureLimitMaximum = binaryReader.ReadUInt16();
      // Discards the 2-byte reserved word at offset 246 so the queue sizes start at 248.
      binaryReader.ReadUInt16();
      InspectionLogIncomingQueueSizeBytes = binaryReader.ReadUInt32();
      InspectionLogPublishQueueSizeBytes = binaryReader.ReadUInt32();
      Camera1AutoExposureStatus = binaryReader.ReadUInt32();
      TrainingPatternPending = binaryReader.ReadUInt16();
      ApplyingChangesPending = binaryReader.ReadUInt16();
      // The FTP status sits at offset 264 and is stored as the raw FTPConnectionStatusType value.
      FTPConnectionStatus = binaryReader.ReadUInt16();
      // The write-start marker at offset 266 is stored directly, without notification.
      _IECustomStringWriteStart = binaryReader.ReadUInt16();
      // Reads _IndustrialProtocolCustomString.Length (52) bytes into a new array, from offset 268
      // up to 320.
      _IECustomStringPending = binaryReader.ReadBytes(_IndustrialProtocolCustomString.Length);
      // The write-end marker sits at offset 320.
      _IECustomStringWriteEnd = binaryReader.ReadUInt16();
      // Discards the reserved word at 322; the calibration word starts at 324.
      binaryReader.ReadUInt16();

      // Both branches consume the 4 bytes at offset 324, so the reader sits at 328 either way. A
      // version below 5 leaves _CalibrationState unchanged.
      if (_HeaderVersion >= 5)
      {
        _CalibrationState = binaryReader.ReadUInt32();
      }
      else
      {
        for (int x = 0; x < 4; x++)
          binaryReader.ReadByte();
      }
      

      // Uses SizeBytes from the block, not the stream length. A block reporting HeaderVersion 2
      // inside an 836-byte stream therefore stops reading at offset 328.
      if (_HeaderVersion >= 3 && SizeBytes >= STRUCTURE_SIZE_BYTES_VERSION_2)
      {
        //data from the firmware older than g667 does not have the new fields; in this case we should not attempt to read the inspection trend
        uint inspectionTrendCount = 0;
        // The trend change count sits at offset 328.
        inspectionTrendCount = binaryReader.ReadUInt32();


        // Example: with a stored count of 5 and an incoming count of 6, it reads the entry count
        // and 500 bytes, then stores 6. If 6 arrives again, it skips 504 bytes. A lower incoming
        // count is also skipped until it exceeds the stored value.
        if (inspectionTrendCount > _InspectionTrendChangeCount)//process inspection trend only if the changed and the FW has inspection trend available in the device status surface
        {
          // The entry count sits at offset 332 and the entries run from 336 to 835.
          _InspectionTrendEntryCount = binaryReader.ReadUInt32();
          // Fills the existing 500-byte array in place instead of allocating a new one.
          binaryReader.Read(_InspectionTrendEntries, 0, 500);
          // Set after the entries are read, so subscribers reacting to this notification already
          // see the new entries.
          InspectionTrendChangeCount = inspectionTrendCount;
        }
        else
        {
          // Moving BaseStream.Position requires a seekable stream. It jumps past the entry count
          // and entries so the CRC section starts at offset 836.
          binaryReader.BaseStream.Position += 4 + 500;//4 bytes entry count, 500 bytes are inspection trend
        }
      }

      if (_HeaderVersion >= 4 && SizeBytes >= STRUCTURE_SIZE_BYTES_VERSION_4)
      {
        // Starts at offset 836 and reads 16 bytes of CRCs plus 20 bytes of uptime, ending at 872.
        LiveGlobalCRC = binaryReader.ReadUInt32();
        LiveInspectionCRC = binaryReader.ReadUInt32();
        LastTriggeredGlobalCRC = binaryReader.ReadUInt32();
        LastTriggeredInspectionCRC = binaryReader.ReadUInt32();
        DeviceUpTimeTicks = binaryReader.ReadUInt64();
        DeviceUpTimeDivisor = binaryReader.ReadUInt64();
        DeviceHourCount = binaryReader.ReadUInt32();
      }

      // Equal start and end markers mean the device finished writing the pending string between
      // them, and a nonzero start that differs from the last accepted one means the string is new.
      // Example: with previous 0, start 7 and end 7, the string is published and previous becomes
      // 7. On the next poll, start 7 and end 7 are skipped. Start 8 with end 7 is skipped until
      // the end marker catches up.
      if (_IECustomStringWriteStart != 0 && _IECustomStringWriteStart != _IECustomStringWriteStartPrevious
        && _IECustomStringWriteStart == _IECustomStringWriteEnd)
      {
        IndustrialProtocolCustomString = _IECustomStringPending;
        _IECustomStringWriteStartPrevious = _IECustomStringWriteStart;
      }

      // active inspection changed
      if(slotNumber == ActiveInspectionSlotNumber && activeCRC != ActiveInspectionCRC)
      {
        // Copies the handler to a local for the same reason as FirePropertyChanged. Example: going
        // from slot 2 with CRC A to slot 2 with CRC B raises the event. Going to slot 3 with CRC B
        // does not, because the slot changed.
        var evHandler = ActiveInspectionCRCChanged;
        if(evHandler != null)
        {
          evHandler(this, EventArgs.Empty);
        }
      }

      return true;
    }

    #endregion Methods
  }

}
