/*
 * Reads, writes, copies and clears the fixed header that comes before each payload: a 24-byte
 * prefix, four 16-bit fields, a 32-bit instance number and a nested payload-info record built from
 * an offset and a size. FromStream fills the fields from a BinaryReader only when at least 44
 * bytes are available, then reports whether the payload type is one it accepts. ToStream writes
 * the same fields in the same order. Reset and CopyFrom overwrite the fields in place, so one
 * object can be kept and refilled for each message, as ChangeSet does with its own header.
 */
using System;
using System.IO;

namespace BelveTor.Model.MemoryCore
{
    public class StandardExportHeader
    {
        /// <summary>
        /// Minimum byte count FromStream needs. The 24-byte prefix plus four ushorts (8) plus one
        /// uint (4) is 36, which leaves 8 of the 44 bytes for the PayloadInfo section read at the
        /// end.
        /// </summary>
        public static readonly int DEFAULT_EXPORT_HEADER_SIZE_BYTES = 44;
        /// <summary>
        /// Length of _Prefix. Reset, CopyFrom and FromStream each loop over or read exactly this
        /// many bytes, so changing it changes the header layout.
        /// </summary>
        public static readonly int DEFAULT_PREFIX_LENGTH = 24;

        /// <summary>
        /// Zero is what Reset leaves in PayloadType. FromStream returns false for it, because it is
        /// neither in the accepted list nor in the 100–199 range.
        /// </summary>
        public static readonly ushort PAYLOAD_TYPE_INVALID = 0;

        public static readonly ushort PAYLOAD_TYPE_INSPECTION_DEFINITION = 1;
        public static readonly ushort PAYLOAD_TYPE_CAPTURED_INSPECTION = 2;
        public static readonly ushort PAYLOAD_TYPE_INSPECTION_SLOT_LIST = 3;
        public static readonly ushort PAYLOAD_TYPE_INSPECTION_SLOT_LIST_ERROR = 4;
        public static readonly ushort PAYLOAD_TYPE_DEVICE_SETTINGS_DOWNLOAD = 5;
        public static readonly ushort PAYLOAD_TYPE_DEVICE_SETTINGS_DOWNLOAD_ERROR = 6;
        public static readonly ushort PAYLOAD_TYPE_DEVICE_SETTINGS_UPLOAD = 7;
        public static readonly ushort PAYLOAD_TYPE_DEVICE_SETTINGS_UPLOAD_ERROR = 8;

        /// <summary>
        /// FromStream accepts all four change-set codes. Note that the number sequence skips 9.
        /// </summary>
        public static readonly ushort PAYLOAD_TYPE_DS_CHANGE_SET = 10;
        public static readonly ushort PAYLOAD_TYPE_INSP_DEF_CHANGE_SET = 11;
        public static readonly ushort PAYLOAD_TYPE_INSP_INPUTS_CHANGE_SET = 12;
        public static readonly ushort PAYLOAD_TYPE_INSP_TEACH_CHANGE_SET = 13;


        public static readonly ushort PAYLOAD_TYPE_PUBLISH_LOG_INSTANCE = 20;
        public static readonly ushort PAYLOAD_TYPE_PUBLISH_LOG_ABORTED = 21;
        public static readonly ushort PAYLOAD_TYPE_PUBLISH_DEVICE_STATUS = 25;

        public static readonly ushort PAYLOAD_TYPE_NO_SUCH_INSPECTION = 30;
        public static readonly ushort PAYLOAD_TYPE_BAD_PARAMETER = 31;

        public static readonly ushort PAYLOAD_TYPE_DOWNLOAD_COMPLETE = 32;
        public static readonly ushort PAYLOAD_TYPE_UPLOAD_COMPLETE = 33;
        public static readonly ushort PAYLOAD_TYPE_INCOMPATIBLE = 34;
        public static readonly ushort PAYLOAD_TYPE_SENSOR_ERROR = 35;
        public static readonly ushort PAYLOAD_TYPE_INSP_UPLOAD_FEATURES_INCOMPATIBLE = 36;

        public static readonly ushort PAYLOAD_TYPE_COMPATIBLE_PLATFORM_VERSION_LIST = 37;

        public static readonly ushort PAYLOAD_TYPE_INSP_UPLOAD_FEATURES_INCOMPATIBLE_REJECTED = 38;

        public static readonly ushort PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO = 40;
        public static readonly ushort PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO_ERROR = 41;
        public static readonly ushort PAYLOAD_TYPE_BACKGROUND_PREVIEW_ABORTED = 50;
        public static readonly ushort PAYLOAD_TYPE_BACKGROUND_TEACH_ABORTED = 51;
        public static readonly ushort PAYLOAD_TYPE_BACKGROUND_BOTH_TEACH_AND_PREVIEW_ABORTED = 52;

        /// <summary>
        /// None of 55, 56 or 57 is in FromStream's accepted list or in its 100–199 range, so a
        /// header carrying any of these codes makes FromStream return false.
        /// </summary>
        public static readonly ushort PAYLOAD_TYPE_UPLOAD_INSUFFICIENT_MEMORY = 56;
        public static readonly ushort PAYLOAD_TYPE_UPLOAD_IMAGE_ERROR = 57;

        public static readonly ushort PAYLOAD_TYPE_INSUFFICIENT_MEMORY = 55;
        public static readonly ushort PAYLOAD_TYPE_IMAGE_ERROR = 56;

        public static readonly ushort PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_NONE = 60;
        public static readonly ushort PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_OFF_TO_ON = 61;
        public static readonly ushort PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_ON_TO_OFF = 62;
        public static readonly ushort PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_MULTIPLIER = 63;
        public static readonly ushort PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_UNIT_NAME = 64;
        public static readonly ushort PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_PRECISION = 65;
        public static readonly ushort PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_MODE = 66;


        public static readonly ushort PAYLOAD_TYPE_IVU_SCREEN_UPDATE = 85;
        public static readonly ushort PAYLOAD_TYPE_REMOTE_SESSION_KICKOFF = 86;

        public static readonly ushort PAYLOAD_TYPE_SCOPE_TOC = 90;
        public static readonly ushort PAYLOAD_TYPE_SCOPE_DATA_SET = 95;

        /// <summary>
        /// These are const rather than static readonly, so they can serve as switch case labels.
        /// FromStream accepts every value from 100 (FW_UPDATE_OK) through 199
        /// (FW_UPDATE_FAIL_UNKNOWN), including the manifest codes and numbers with no name here.
        /// </summary>
        public const ushort PAYLOAD_TYPE_FW_UPDATE_OK = 100;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_SYSTEM_SHUTDOWN = 101;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_UPLOADING = 102;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_VERIFYING = 103;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_STORING = 104;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_REBOOTING = 105;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_SET_TIMEOUT = 110;
        /// <summary>
        /// VALUE_MINIMUM and VALUE_MAXIMUM (120 and 149) bound a sub-range inside the 100–199
        /// block. It covers the VALID_* codes and the manifest codes 130–145.
        /// </summary>
        public const ushort PAYLOAD_TYPE_FW_UPDATE_VALUE_MINIMUM = 120;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_VALID_UPGRADING = 120;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_VALID_DOWNGRADING = 121;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_PREFIX_INVALID = 130;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_VERSION_TOO_LOW = 131;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_VERSION_TOO_HIGH = 132;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_CONFIG_TOO_LOW = 133;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_CONFIG_TOO_HIGH = 134;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_INSP_TOO_LOW = 135;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_INSP_TOO_HIGH = 136;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_COUNT_INVALID = 137;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_ID_NOT_SUPPORTED = 138;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_VERSION_LOW = 139;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_VERSION_HIGH = 140;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_COUNT_INVALID = 141;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_TYPE_MISSING = 142;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_TYPE_NOT_SUPPORTED = 143;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_WILL_NOT_FIT = 144;
        public const ushort EXPORT_HEADER_FW_UPDATE_MANIFEST_CRC_MISMATCH = 145;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_VALUE_MAXIMUM = 149;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_FAIL_CLIENTS_CONNECTED = 151;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_NOT_RUNNING = 152;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_MAILBOX = 153;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_TASK_UNRESPONSIVE = 154;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_FAIL_PREPARING_FLASH = 155;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_FAIL_SAVING_TO_FLASH = 156;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_FAIL_BOOT_UPDATING = 157;
        public const ushort PAYLOAD_TYPE_FW_UPDATE_FAIL_UNKNOWN = 199;


        /// <summary>
        /// These are declared uint while PayloadType is a ushort. In FromStream's comparisons the
        /// ushort is promoted to uint, so codes 200, 210, 220 and 230 still match.
        /// </summary>
        public const uint PAYLOAD_TYPE_DEBUG_LOG_HEADER = 200;
        public const uint PAYLOAD_TYPE_DEBUG_LOG_ENTRIES = 210;
        public const uint PAYLOAD_TYPE_DEBUG_LOG_EMPTY_ENTRY = 220;
        public const uint PAYLOAD_TYPE_DEBUG_LOG_RESET = 230;


        /// <summary>
        /// FromStream accepts every login code below except USER_LOGIN_CANCELED (252), so a header
        /// with that type returns false.
        /// </summary>
        public const uint EXPORT_HEADER_USER_LOGIN_REQUIRED = 250;
        public const uint EXPORT_HEADER_USER_LOGIN_NOT_REQUIRED = 251;
        public const uint EXPORT_HEADER_USER_LOGIN_CANCELED = 252;
        public const uint EXPORT_HEADER_USER_LOGIN_SUCCESS = 255;
        public const uint EXPORT_HEADER_USER_LOGIN_SUCCESS_BACKUP_ONLY = 256;
        public const uint EXPORT_HEADER_USER_LOGIN_SUCCESS_RESTORE_ONLY = 257;
        public const uint EXPORT_HEADER_USER_LOGIN_MASTER = 258;
        public const uint EXPORT_HEADER_USER_LOGIN_FAILED_USERNAME_NOT_FOUND = 265;
        public const uint EXPORT_HEADER_USER_LOGIN_FAILED_INCORRECT_PASSWORD = 266;
        public const uint EXPORT_HEADER_USER_LOGIN_FAILED_ACTION_NOT_ALLOW = 267;

        /// <summary>
        /// The field initializers allocate the prefix array and PayloadInfo, so every numeric field
        /// starts at zero and the object is ready for FromStream or CopyFrom.
        /// </summary>
        public StandardExportHeader()
        {

        }

        /// <summary>
        /// The prefix is left as 24 zero bytes, so ToStream writes zeros there unless a caller
        /// fills the array returned by Prefix first. Size is a ushort here, while the payload size
        /// is a uint.
        /// </summary>
        public StandardExportHeader(
            ushort version,
            ushort size,
            ushort protocolVersion,
            ushort payloadType,
            uint payloadInstance,
            uint payloadOffsetBytes,
            uint payloadSizeBytes)
        {
            _Version = version;
            _Size = size;
            _ProtocolVersion = protocolVersion;
            _PayloadType = payloadType;
            _PayloadInstance = payloadInstance;
            // Replaces the PayloadInfoHeader created by the field initializer with one holding the
            // given offset and size.
            _PayloadInfo = new PayloadInfoHeader(payloadOffsetBytes, payloadSizeBytes);
        }

        /// <summary>
        /// Clears the header in place without reallocating anything. References taken earlier from
        /// Prefix or PayloadInfo stay attached to this header and see the zeros.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < DEFAULT_PREFIX_LENGTH; i++)
            {
                _Prefix[i] = 0;
            }
            _Version = 0;
            _Size = 0;
            _ProtocolVersion = 0;
            _PayloadType = 0;
            _PayloadInstance = 0;
            _PayloadInfo.Reset();
        }

        /// <summary>
        /// Copies the prefix byte by byte into this header's own array rather than sharing
        /// otherHeader's, so later changes to otherHeader's prefix do not show up here. A null
        /// otherHeader throws when its Prefix is first read.
        /// </summary>
        public void CopyFrom(StandardExportHeader otherHeader)
        {
            for (int i = 0; i < DEFAULT_PREFIX_LENGTH; i++)
            {
                _Prefix[i] = otherHeader.Prefix[i];
            }
            _Version = otherHeader.Version;
            _Size = otherHeader.Size;
            _ProtocolVersion = otherHeader.ProtocolVersion;
            _PayloadType = otherHeader.PayloadType;
            _PayloadInstance = otherHeader.PayloadInstance;
            _PayloadInfo.CopyFrom(otherHeader.PayloadInfo);
        }
        //Return true if the payload type is one we currently handle.
        public bool FromStream(BinaryReader binaryReader, int bytesAvailable)
        {

            // Rejects a null reader before any field is touched.
            if (binaryReader == null)
            {
                throw new ArgumentNullException("binaryReader");
            }
            // Returns false without reading, so the stream position stays put and the caller can
            // try again once at least 44 bytes have arrived.
            if (bytesAvailable < DEFAULT_EXPORT_HEADER_SIZE_BYTES)
            {
                return false;
            }

            // Fields are read in the order ToStream writes them. BinaryReader decodes the integers
            // as little-endian.
            binaryReader.Read(_Prefix, 0, DEFAULT_PREFIX_LENGTH);
            _Version = binaryReader.ReadUInt16();
            _Size = binaryReader.ReadUInt16();
            _ProtocolVersion = binaryReader.ReadUInt16();
            _PayloadType = binaryReader.ReadUInt16();
            _PayloadInstance = binaryReader.ReadUInt32();

            // PayloadInfoHeader reads its own part of the header, the last section of the 44
            // bytes.
            _PayloadInfo.FromStream(binaryReader);

            // All fields are stored before this check, so even when the method returns false the
            // object holds the header just read. For example, type 34 is not listed and is below
            // 100, so the result is false; type 150 is not listed but falls within 100–199, so the
            // result is true.
            if (_PayloadType != PAYLOAD_TYPE_INSPECTION_DEFINITION &&
               _PayloadType != PAYLOAD_TYPE_CAPTURED_INSPECTION &&
               _PayloadType != PAYLOAD_TYPE_INSPECTION_SLOT_LIST &&
               _PayloadType != PAYLOAD_TYPE_INSPECTION_SLOT_LIST_ERROR &&
               _PayloadType != PAYLOAD_TYPE_DEVICE_SETTINGS_DOWNLOAD &&
               _PayloadType != PAYLOAD_TYPE_DEVICE_SETTINGS_DOWNLOAD_ERROR &&
               _PayloadType != PAYLOAD_TYPE_DEVICE_SETTINGS_UPLOAD &&
               _PayloadType != PAYLOAD_TYPE_DEVICE_SETTINGS_UPLOAD_ERROR &&
               _PayloadType != PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO &&
               _PayloadType != PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO_ERROR &&
               _PayloadType != PAYLOAD_TYPE_DS_CHANGE_SET &&
               _PayloadType != PAYLOAD_TYPE_INSP_DEF_CHANGE_SET &&
               _PayloadType != PAYLOAD_TYPE_INSP_INPUTS_CHANGE_SET &&
               _PayloadType != PAYLOAD_TYPE_INSP_TEACH_CHANGE_SET &&
               _PayloadType != PAYLOAD_TYPE_PUBLISH_LOG_INSTANCE &&
               _PayloadType != PAYLOAD_TYPE_NO_SUCH_INSPECTION &&
               _PayloadType != PAYLOAD_TYPE_BAD_PARAMETER &&
               _PayloadType != PAYLOAD_TYPE_UPLOAD_COMPLETE &&
               _PayloadType != PAYLOAD_TYPE_PUBLISH_LOG_ABORTED &&
               _PayloadType != PAYLOAD_TYPE_PUBLISH_DEVICE_STATUS &&
               _PayloadType != PAYLOAD_TYPE_DEBUG_LOG_HEADER &&
               _PayloadType != PAYLOAD_TYPE_DEBUG_LOG_ENTRIES &&
               _PayloadType != PAYLOAD_TYPE_DEBUG_LOG_EMPTY_ENTRY &&
               _PayloadType != PAYLOAD_TYPE_DEBUG_LOG_RESET &&
               _PayloadType != PAYLOAD_TYPE_BACKGROUND_PREVIEW_ABORTED &&
               _PayloadType != PAYLOAD_TYPE_BACKGROUND_TEACH_ABORTED &&
               _PayloadType != PAYLOAD_TYPE_BACKGROUND_BOTH_TEACH_AND_PREVIEW_ABORTED &&
               _PayloadType != PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_NONE &&
               _PayloadType != PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_OFF_TO_ON &&
               _PayloadType != PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_ON_TO_OFF &&
               _PayloadType != PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_MULTIPLIER &&
               _PayloadType != PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_UNIT_NAME &&
               _PayloadType != PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_PRECISION &&
               _PayloadType != PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_MODE &&
               _PayloadType != PAYLOAD_TYPE_INSP_UPLOAD_FEATURES_INCOMPATIBLE &&
               _PayloadType != PAYLOAD_TYPE_INSP_UPLOAD_FEATURES_INCOMPATIBLE_REJECTED &&
               _PayloadType != PAYLOAD_TYPE_COMPATIBLE_PLATFORM_VERSION_LIST &&
               _PayloadType != EXPORT_HEADER_USER_LOGIN_REQUIRED &&
               _PayloadType != EXPORT_HEADER_USER_LOGIN_NOT_REQUIRED &&
               _PayloadType != EXPORT_HEADER_USER_LOGIN_SUCCESS &&
               _PayloadType != EXPORT_HEADER_USER_LOGIN_SUCCESS_BACKUP_ONLY &&
               _PayloadType != EXPORT_HEADER_USER_LOGIN_SUCCESS_RESTORE_ONLY &&
               _PayloadType != EXPORT_HEADER_USER_LOGIN_MASTER &&
               _PayloadType != EXPORT_HEADER_USER_LOGIN_FAILED_USERNAME_NOT_FOUND &&
               _PayloadType != EXPORT_HEADER_USER_LOGIN_FAILED_INCORRECT_PASSWORD &&
               _PayloadType != EXPORT_HEADER_USER_LOGIN_FAILED_ACTION_NOT_ALLOW &&
               _PayloadType != PAYLOAD_TYPE_IVU_SCREEN_UPDATE &&
               _PayloadType != PAYLOAD_TYPE_REMOTE_SESSION_KICKOFF)
            {
                // This is the fallback for types not in the list: the whole firmware-update block
                // from 100 through 199 counts as handled.
                if (_PayloadType < PAYLOAD_TYPE_FW_UPDATE_OK || _PayloadType > PAYLOAD_TYPE_FW_UPDATE_FAIL_UNKNOWN)
                {
                    return false;
                }
            }

 
            return true;
        }

        /// <summary>
        /// Writes the whole 24-byte prefix array and then each field, in the order FromStream reads
        /// them. A header written here and read back gives the same values. The method returns true
        /// on every path.
        /// </summary>
        public bool ToStream(BinaryWriter writer)
        {
            writer.Write(_Prefix);
            writer.Write(_Version);
            writer.Write(_Size);
            writer.Write(_ProtocolVersion);
            writer.Write(_PayloadType);
            writer.Write(_PayloadInstance);
            PayloadInfo.ToStream(writer);
            return true;
        }

        /// <summary>
        /// Returns the live array, not a copy. Writing into it changes this header and what
        /// ToStream sends.
        /// </summary>
        public byte[] Prefix
        {
            get { return _Prefix; }
        }

        public ushort Version
        {
            get { return _Version; }
        }

        public ushort Size
        {
            get { return _Size; }
        }

        public ushort ProtocolVersion
        {
            get { return _ProtocolVersion; }
        }

        public ushort PayloadType
        {
            get { return _PayloadType; }
        }

        public uint PayloadInstance
        {
            get { return _PayloadInstance; }
        }

        /// <summary>
        /// Returns the live nested object, which Reset and CopyFrom change in place.
        /// </summary>
        public PayloadInfoHeader PayloadInfo
        {
            get { return _PayloadInfo; }
        }

        /// <summary>
        /// Allocated once per instance and never reassigned, so its length always stays
        /// DEFAULT_PREFIX_LENGTH.
        /// </summary>
        private byte[] _Prefix = new byte[DEFAULT_PREFIX_LENGTH];
        private ushort _Version;
        private ushort _Size;
        private ushort _ProtocolVersion;
        private ushort _PayloadType;
        private uint _PayloadInstance;
        private PayloadInfoHeader _PayloadInfo = new PayloadInfoHeader();
    }
}
