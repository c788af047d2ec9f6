/*
 * Declares the numeric codes for communication channel states and sub-states, command-channel
 * events, device connection states, field severity, maintenance operation events and network
 * packet kinds. Every member has an explicit value, so reordering members never changes the number
 * a member carries, and a new member needs a value not yet taken within its enum. Each enum here
 * gives 0 to its first member, which is therefore what default(T) and an unset field of that type
 * hold.
 */
namespace BelveTor.Model
{
    #region Enums

    /// <summary>State of a communication channel</summary>
    public enum ChannelStateType
    {
        /// <summary>
        /// An unset ChannelStateType reads as RESERVED, not as DISCONNECTED.
        /// </summary>
        RESERVED = 0,
        CONNECTING = 1,
        CONNECTING_FAILED = 2,
        CONNECTED = 3,
        DISCONNECTED = 4,
        CONNECTION_LOST = 5,
        CONNECTION_ABORTED = 6
    }

    /// <summary>Sub-state of a communication channel</summary>
    public enum ChannelSubStateType
    {
        IDLE = 0,
        TRANSMITTING = 1,
        TRANSMIT_COMPLETED = 2,
        /// <summary>
        /// The receive path with a known byte count has a standby value ahead of its active one;
        /// the path with an unknown count has only the active value.
        /// </summary>
        RECEIVING_BYTE_COUNT_KNOWN_STANDBY = 3,
        RECEIVING_BYTE_COUNT_KNOWN = 4,
        RECEIVING_BYTE_COUNT_UNKNOWN = 5,
        RECEIVE_COMPLETED = 6,
        /// <summary>
        /// Error sub-states occupy 7 to 9, after every non-error value, so a check such as value
        /// &gt;= ERROR_TRANSMIT selects exactly the errors.
        /// </summary>
        ERROR_TRANSMIT = 7,
        ERROR_RECEIVE = 8,
        ERROR_NACK = 9
    }

    /// <summary>Events raised by the command channel</summary>
    public enum CommandChannelEventType
    {
        /// <summary>
        /// Failure is 0, so an event value never assigned reads as a failure rather than as a
        /// received response.
        /// </summary>
        COMMAND_RESPONSE_FAILURE = 0,
        COMMAND_RESPONSE_RECEIVED = 1
    }

    /// <summary>Connection state of a device</summary>
    public enum ConnectionStateType
    {
        ONLINE = 0,
        OFFLINE = 1,
        SHUTDOWN = 2,
        REBOOT = 3,
        NETADDRC = 4,
        FWUPDATE = 5,
        NOT_FOUND = 6,
        RESTORE = 7,
        CONNECTED_TO_GUI = 8,
        CONNECTED_TO_REMOTE_GUI = 9
    }

    /// <summary>State of a field</summary>
    public enum FieldStateType
    {
        /// <summary>
        /// Values rise with severity, from 0 for NORMAL to 2 for ERROR, so the larger of two states
        /// is the more severe.
        /// </summary>
        NORMAL = 0,
        WARNING = 1,
        ERROR = 2
    }

    /// <summary>Events raised by maintenance operations</summary>
    public enum MaintenanceOperationEventType
    {
        CONNECTED = 0,
        DISCONNECTED = 1,
        FILE_UPLOAD_COMPLETED = 2,
        IMAGE_UPLOAD_ERROR_TIMEOUT = 3,
        SUCCESS = 4,
        SEND_SUCCESS = 5,
        INSPECTION_DOWNLOAD_REQUEST_COMPLETED = 6,
        INSPECTION_DOWNLOAD_COMPLETED = 7,
        INSPECTION_DOWNLOAD_ERROR_TIMEOUT = 8,
        INSPECTION_DOWNLOAD_ERROR_PARAM = 9,
        INSPECTION_DOWNLOAD_ERROR_NO_SUCH_INSPECTION = 10,
        INSPECTION_DOWNLOAD_ERROR_BAD_HEADER = 11,
        INSPECTION_DOWNLOAD_ERROR_INCOMPATIBLE = 12,
        INSPECTION_UPLOAD_REQUEST_COMPLETED = 13,
        INSPECTION_UPLOAD_COMPLETED = 14,
        INSPECTION_UPLOAD_ERROR_TIMEOUT = 15,
        INSPECTION_UPLOAD_ERROR_PARAM = 16,
        INSPECTION_SLOT_LIST_REQUEST_COMPLETED = 17,
        INSPECTION_SLOT_LIST_REQUEST_ERROR = 18,
        INSPECTION_UPLOAD_ERROR_FEATURE_INCOMPATIBLE = 19,
        INSPECTION_UPLOAD_ERROR_FEATURE_INCOMPATIBLE_REJECTED = 20,
        INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_OFF_TO_ON = 21,
        INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_ON_TO_OFF = 22,
        INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_MULTIPLIER = 23,
        INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_UNIT_NAME = 24,
        INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_PRECISION = 25,
        INSPECTION_UPLOAD_WARNING_TRANSFORM_MISMATCH_MODE = 26,
        DEVICE_SETTINGS_DOWNLOAD_REQUEST_ERROR = 27,
        DEVICE_SETTINGS_UPLOAD_REQUEST_ERROR = 28,
        SENSOR_INFO_REQUEST_COMPLETED = 29,
        SENSOR_INFO_REQUEST_ERROR = 30,
        FW_UPDATE_PREVIEW_OK = 31,
        FW_UPDATE_STATUS = 32,
        FW_UPDATE_ERROR = 33,
        FW_UPDATE_TIMEOUT = 34,
        INTERNAL_ERROR = 35,

        // 36-53 -> events that the maintenance service handles by name
        InsufficientMemory = 36,
        UploadVersionMismatch = 37,
        UploadDeviceClassMismatch = 38,
        UploadPlatformMismatch = 39,
        UploadParseInspectionFailed = 40,
        UploadParseImageAndAnimationsFailed = 41,
        DownloadMemoryError = 42,
        PowerDown = 43,
        UploadNotCompleted = 44,
        DownloadNotCompleted = 45,
        DeviceSettingsUploaded = 46,
        DeviceSettingsDownloaded = 47,
        SensorInfoMaskAndDisplayCodeDeleted = 48,
        InvalidSettingsBlock = 49,
        UploadMoreAnimations = 50,
        UploadParseAnimationsFailed = 51,
        UploadAnimationLengthFailed = 52,
        /// <summary>
        /// 53 is the highest value in use, and values run without gaps from 0 to 53.
        /// </summary>
        UploadAnimationDataLengthFailed = 53
    }

    /// <summary>Type of a network packet</summary>
    public enum PacketType
    {
        BROADCAST = 0,
        REPLY = 1
    }

    #endregion Enums
}
