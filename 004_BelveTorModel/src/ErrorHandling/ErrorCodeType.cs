using System.Linq;
using BelveTor.Languages;

namespace BelveTor.Model.ErrorHandling
{
    /// <summary>
    /// The numeric values are the codes themselves, so renumbering an entry changes what users see
    /// and what is logged; blocks of numbers are grouped per category with gaps left for later
    /// codes.
    /// </summary>
    [ExpectTranslation]
    public enum ErrorCodeType : int
    {
        #region GENERIC CATEGORY
        /// <summary>
        /// Zero is the enum default, so an uninitialized ErrorCodeType reads as no error.
        /// </summary>
        E_NONE = 0,
        #endregion

        #region SENSOR CONNECTIVITY CATEGORY
        /// <summary>
        /// The connectivity category starts at 10000; new connection codes should stay within 10000
        /// to 10899, which is the span this region reserves.
        /// </summary>
        E_PROTOCOL_TOO_LOW = 10000,
        E_PROTOCOL_TOO_HIGH = 10001,

        // ERRs not caught between 10002 and 10004..

        E_SENSOR_PING_FAILED = 10005,
        MaitenanceServiceFailed = 10006,

        // ERRs not caught between 10007 and 10009..

        E_CONNECTION_FAILED_SOCKET_NULL = 10010,
        E_CONNECTION_FAILED_SOCKET_CLOSED = 10011,
        E_CONNECTION_FAILED_TIMEOUT = 10012,
        // ERRs not caught for 10013..

        E_CONNECTION_FAILED_EXCEPTION_POLL = 10020,
        E_CONNECTION_FAILED_EXCEPTION_BEGIN_CONNECT = 10021,
        E_CONNECTION_FAILED_EXCEPTION_BEGIN_SEND = 10022,
        E_CONNECTION_FAILED_EXCEPTION_BEGIN_RECEIVE = 10023,
        E_CONNECTION_FAILED_EXCEPTION_READ_BYTES = 10024,
        E_CONNECTION_FAILED_EXCEPTION_IS_COMPLETED = 10025,
        E_CONNECTION_FAILED_EXCEPTION_END_RECEIVE = 10026,
        E_CONNECTION_FAILED_EXCEPTION_CLIENT_CONNECTED = 10027,
        // ERRs not caught for 10028 .. 10039

        E_CONNECTION_REFUSED_ALREADY_CONNECTED = 10040,
        E_CONNECTION_REFUSED_NO_LISTENER = 10041,
        // ERRs not caught between 10042 .. 10049

        E_CONNECTION_LOST_SOCKET_NULL = 10050,
        E_CONNECTION_LOST_SOCKET_CLOSED = 10051,
        /// <summary>
        /// 10052 is skipped here, so it is free rather than taken.
        /// </summary>
        E_CONNECTION_LOST_ZERO_BYTE_READ = 10053,
        E_CONNECTION_LOST_COMPLETION_FLAG = 10054,
        E_CONNECTION_LOST_KEEP_ALIVE_EXPIRED = 10055,
        // ERRs not caught between 10056 and 10059

        E_CONNECTION_LOST_STATE_MACHINE = 10070,
        E_CONNECTION_LOST_STATE_MACHINE_ZERO_BYTES_NEEDED = 10071,
        //ERRs not caught for 10072 .. 10079

        E_CONNECTION_LOST_EXCEPTION = 10080,
        // ERRs not caught between 10081..10084

        E_CONNECTION_LOST_EXCEPTION_ASYNCH_CONNECT_CALLBACK = 10085,
        E_CONNECTION_LOST_EXCEPTION_ASYNCH_RECEIVE_CALLBACK = 10086,
        // ERRs not caught between 10087..10090

        E_CONNECTION_RECEIVE_TIMED_OUT_NO_DATA = 10091,
        E_CONNECTION_RECEIVE_TIMED_OUT_PARTIAL_DATA = 10092,
        E_CONNECTION_RECEIVE_PARSING_ERROR = 10093,
        E_CONNECTION_RECEIVE_OVERRUN = 10094,
        E_CONNECTION_RECEIVE_TIMED_OUT_UNKNOWN_STATE = 10095,

        // Because of KEEP_ALIVE behavior - TX TIMEOUT from socket-connection perpsective means socket is closed, if we have sent nothing, or partial message, consider that a bad thing happened, and close the pipe..
        E_CONNECTION_TRANSMIT_TIMED_OUT_NO_DATA = 10096,
        E_CONNECTION_TRANSMIT_TIMED_OUT_PARTIAL_DATA = 10097,



        // ERRs not caught between 10098..10099

        E_CONNECTION_ERROR_SEND_BUFFER_EXCEPTION_PREPARE = 10100,
        E_CONNECTION_ERROR_SEND_BUFFER_INVALID_BYTES_NEEDED = 10101,
        // ERRs not caught between 10102..10109

        E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE = 10110,
        E_CONNECTION_ERROR_EXCEPTION_CHANNEL_LOG_UPDATE = 10111,
        // ERRs not caught between 10112..10119

        E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PORT_STATE = 10120,
        //ERRs not caught between 10121 - 10124,
        E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_CAPTURE = 10125,
        E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL = 10126,
        // ERRs not caught between 10127..10139

        E_CONNECTION_ERROR_EXCEPTION_KEEP_ALIVE_CHECK = 10140,
        // ERRs not caught between 10141..10149

        E_CONNECTION_ERROR_EXCEPTION_FORMAT_REQUEST = 10150,


        // ERRs not caught between 10151..10189



        E_CONNECTION_ERROR_ASYNCH_RECEIVE_CALLBACK_OVERLAPPED = 10190,
        // ERRs not caught between 10191..10299

        E_RELEASE_TYPE_MISMATCH = 10300,
        // NB: 10301-10899 still unused

        #endregion

        #region FIRMWARE UPDATE CATEGORY
        E_FIRMWARE_UPDATE_MANIFEST_PREFIX_INVALID = 10900,
        /// <summary>
        /// 10901 to 10909 are free; the version checks start at 10910.
        /// </summary>
        E_FIRMWARE_UPDATE_MANIFEST_VERSION_TOO_LOW = 10910,
        E_FIRMWARE_UPDATE_MANIFEST_VERSION_TOO_HIGH = 10911,
        E_FIRMWARE_UPDATE_TIMEOUT = 10912,
        #endregion

        #region DISPLAY REFRESH CATEGORY
        /// <summary>
        /// 20000 sits in the display refresh block and is not the first of the persistence codes at
        /// 20100.
        /// </summary>
        E_DISPLAY_REFRESH_UNHANDLED_EXCEPTION = 20000,
        // ERRs not caught between 20002..20009

        E_DISPLAY_REFRESH_INVALID_CAPTURED_INSPECTION = 20001,

        E_DISPLAY_REFRESH_EXCEPTION_CHILD_VMS_CREATE = 20010,
        E_DISPLAY_REFRESH_EXCEPTION_CHILD_VMS_RELEASE = 20011,
        // ERRs not caught between 20012..20019

        E_DISPLAY_REFRESH_EXCEPTION_INSPECTION_DATA_VALUES_ATTACH = 20020,
        E_DISPLAY_REFRESH_EXCEPTION_INSPECTION_DATA_VALUES_DETACH = 20021,
        // ERRs not caught between 20022..20029

        E_DISPLAY_REFRESH_EXCEPTION_INSPECTION_CREATE = 20030,
        // ERRs not caught between 20031..20039

        E_DISPLAY_REFRESH_EXCEPTION_INSPECTION_UPDATE_INPUTS = 20040,
        E_DISPLAY_REFRESH_EXCEPTION_INSPECTION_UPDATE_RESULTS = 20041,
        // ERRs not caught between 20042..20049

        E_DISPLAY_REFRESH_EXCEPTION_DISPLAY_IMAGE_UPDATE = 20050,
        // ERRs not caught between 20051..20059

        E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_PIXEL_UPDATE = 20060,
        E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_PIXEL_SELECTED_TOOL = 20061,
        E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_VECTOR_UPDATE = 20070,
        E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_VECTOR_UPDATE_TOOL = 20071,
        E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_VECTOR_CLEAR = 20072,
        E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_RELEASE_ELEMENTS = 20073,
        // ERRs not caught between 20074..20099



        #endregion

        #region APPLICATION PERSISTENCE CATEGORY
        E_SYSTEM_IO_EXCEPTION = 20100,
        E_INVALID_FILE_FORMAT = 20101,
        // ERRs not caught for 20102

        E_MAX_TOOLS_REACHED = 20103,
        E_RESTORE_EXCEPTION = 20104,
        E_BACKUP_EXCEPTION = 20105,
        // ERRs not caught for 20106 .. 20109

        // APPLICATION STATE SAVE CEPTIONS
        // ERRs not caught for 20110 .. 20119


        // INSPECTION LOG EXCEPTIONS
        // ERRs not caught for 20120 .. 20129

        E_INSPECTION_LOG_SELECTION_EXCEPTION = 20130,
        // ERRs not caught for 20131 .. 20149
        #endregion


        #region EMULATOR CATEGORY
        E_EMULATOR_CONNECTIVITY = 20150,
        E_EMULATOR_DESCRIPTOR_INVALID = 20151,
        E_EMULATOR_NOT_AVAILABLE = 20152,

        E_EMULATOR_KILL_EXCEPTION_WIN32 = 20153,
        E_EMULATOR_KILL_EXCEPTION_NOT_SUPPORTED = 20154,
        E_EMULATOR_KILL_EXCEPTION_INVALID_OPERATION = 20155,


        E_EMULATOR_KILL_EXIT_TIMEOUT = 20156,
        E_EMULATOR_STARTUP_TIMEOUT = 20157,

        E_EMULATOR_STARTUP_EXCEPTION = 20158,
        E_EMULATOR_BEGIN_READ_EXCEPTION = 20159,

        E_EMULATOR_ALREADY_IN_USE = 20160,
        #endregion


        #region MAINTENANCE EVENT CATEGORY
        // not caught between 20161..20199
        // Base of the maintenance event codes: 20200 + MaintenanceOperationEventType value.
        MaintenanceMonitorPortMinError = 20200,
        E_MAINTEVENT_FW_UPDATE_ERROR = 20233,
        E_MAINTEVENT_FW_UPDATE_TIMEOUT = 20234,

        E_MAINTEVENT_IMAGE_UPLOAD_ERROR_TIMEOUT = 20203,

        E_MAINTEVENT_INSPECTION_DOWNLOAD_ERROR_TIMEOUT = 20208,
        E_MAINTEVENT_INSPECTION_DOWNLOAD_ERROR_PARAM = 20209,
        E_MAINTEVENT_INSPECTION_DOWNLOAD_ERROR_NO_SUCH_INSPECTION = 20210,
        E_MAINTEVENT_INSPECTION_DOWNLOAD_ERROR_BAD_HEADER = 20211,
        E_MAINTEVENT_INSPECTION_DOWNLOAD_ERROR_INCOMPATIBLE = 20212,

        E_MAINTEVENT_INSPECTION_UPLOAD_ERROR_TIMEOUT = 20215,
        E_MAINTEVENT_INSPECTION_UPLOAD_ERROR_PARAM = 20216,
        E_MAINTEVENT_INSPECTION_UPLOAD_ERROR_FEATURE_INCOMPATIBLE = 20219,

        E_MAINTEVENT_INTERNAL_ERROR = 20235,
        #endregion

        #region INDUSTRIAL PROTOCOL MAP CATEGORY
        /// <summary>
        /// The protocol map, data export, user profile and calibration blocks each start a new
        /// hundred so they can grow without overlapping.
        /// </summary>
        E_INDUSTRIALPROTOCOL_MAP_GENERIC_NAK = 20400,
        #endregion


        #region DATA EXPORT PROTOCOL MAP CATEGORY
        E_DATAEXPORT_MAP_GENERIC_NAK = 20500,
        #endregion


        #region USER PROFILES CATEGORY
        E_USER_PROFILE_GENERIC_NAK = 20600,
        #endregion


        #region CALIBRATION CATEGORY
        E_CALIBRATION_NAK = 20700,
        #endregion CALIBRATION CATEGORY

        #region PAYLOAD TYPE ERRORS
        /// <summary>
        /// The payload failure codes live in the 30150 to 30199 range, with 30199 kept for an
        /// unknown failure.
        /// </summary>
        PAYLOAD_TYPE_FW_UPDATE_FAIL_CLIENTS_CONNECTED = 30151,
        PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_NOT_RUNNING = 30152,
        PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_MAILBOX = 30153,
        PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_TASK_UNRESPONSIVE = 30154,
        PAYLOAD_TYPE_FW_UPDATE_FAIL_PREPARING_FLASH = 30155,
        PAYLOAD_TYPE_FW_UPDATE_FAIL_SAVING_TO_FLASH = 30156,
        PAYLOAD_TYPE_FW_UPDATE_FAIL_BOOT_UPDATING = 30157,
        PAYLOAD_TYPE_FW_UPDATE_FAIL_UNKNOWN = 30199
        #endregion
    };
}
