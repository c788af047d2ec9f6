/*
 * Builds a 140-byte binary header and writes it with a BinaryWriter. Callers set a payload type
 * from the constant list, a payload size and, where needed, extra values in a 100-byte union area
 * through setters and Write… helpers. ToStream then writes the fixed prefix, the version, size and
 * protocol constants, the caller's values and the whole union area. The slot, frame, cursor and
 * keyboard setters all start at byte 0 of that shared area, so the last one called decides those
 * bytes.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;

using BelveTor.Model;

namespace BelveTor.Model.MemoryCore
{
    public class StandardImportHeader
    {
        public static readonly UInt32 HEADER_PREFIX_LENGTH = 24;
        public static readonly UInt16 HEADER_VERSION = 1;
        /// <summary>
        /// 140 is the sum of what ToStream writes: 24 prefix bytes, four 16-bit values (8), two
        /// 32-bit values (8) and the 100-byte union, so 24 + 8 + 8 + 100 = 140.
        /// </summary>
        public static readonly UInt16 HEADER_SIZE_BYTES = 140;
        public static readonly UInt16 HEADER_PROTOCOL_VERSION = 1;
        public static readonly UInt16 UNION_MAXIMUM_SIZE_BYTES = 100;

        /// <summary>
        /// Values for PayloadType. This class stores and writes them as given and does not check
        /// them against this list.
        /// </summary>
        public static readonly UInt16 IMPORT_HEADER_IMAGE_GRAYSCALE_BMP = 3;
        public static readonly UInt16 IMPORT_HEADER_IMAGE_GRAYSCALE_RAW = 4;
        
        public static readonly UInt16 IMPORT_HEADER_ENTER_RESTORE_MODE = 6;
        public static readonly UInt16 IMPORT_HEADER_REBOOT = 7;
        public static readonly UInt16 IMPORT_HEADER_DOWNLOAD_DEVICE_SETTINGS = 8;
        public static readonly UInt16 IMPORT_HEADER_UPLOAD_DEVICE_SETTINGS = 9;
        public static readonly UInt16 IMPORT_HEADER_DOWNLOAD_INSPECTION = 10;
        public static readonly UInt16 IMPORT_HEADER_UPLOAD_INSPECTION = 11;
        public static readonly UInt16 IMPORT_HEADER_UPLOAD_LOG = 12;
        public static readonly UInt16 IMPORT_HEADER_DOWNLOAD_FILE = 15;
        public static readonly UInt16 IMPORT_HEADER_UPLOAD_FILE = 16;

        public static readonly UInt16 IMPORT_HEADER_DOWNLOAD_All_INSPECTIONS = 17;
        public static readonly UInt16 IMPORT_HEADER_DOWNLOAD_INSPECTION_SLOT_LIST = 18;
        public static readonly UInt16 IMPORT_HEADER_COMPATIBLE_PLATFORM_VERSION_LIST = 19;

        public static readonly UInt16 IMPORT_FIRMWARE_UPDATE_PREVIEW = 20;
        public static readonly UInt16 IMPORT_FIRMWARE_UPDATE_FULL = 21;
        public static readonly UInt16 IMPORT_FIRMWARE_UPDATE_MANIFEST_PREVIEW = 25;
        public static readonly UInt16 IMPORT_FIRMWARE_UPDATE_MANIFEST_AND_PAYLOAD = 26;
        public static readonly UInt16 IMPORT_FIRMWARE_UPDATE_PRODTEST_WITH_MAINFEST = 27;
        public static readonly UInt16 IMPORT_FIRMWARE_UPDATE_MANIFEST_WITH_RESET = 28;
        public static readonly UInt16 IMPORT_HEADER_UPLOAD_ERROR_FILE = 30;
        public static readonly UInt16 IMPORT_HEADER_UPLOAD_ERROR_PARAMETER = 31;
        public static readonly UInt16 IMPORT_HEADER_UPLOAD_COMPLETE = 32;
        public static readonly UInt16 IMPORT_HEADER_UPLOAD_ERROR_VERSION = 33;

        public static readonly UInt16 IMPORT_HEADER_DOWNLOAD_SENSOR_INFO = 40;

        public static readonly UInt16 IMPORT_HEADER_RELEASE_EXPORTED_FRAME = 50;

        public static readonly UInt16 IMPORT_HEADER_USER_LOGIN_TO_CONNECT = 60;
        public static readonly UInt16 IMPORT_HEADER_USER_LOGIN_TO_FW_UPDATE = 61;
        public static readonly UInt16 IMPORT_HEADER_USER_LOGIN_TO_BACKUP_RESTORE = 62;
        public static readonly UInt16 IMPORT_HEADER_USER_LOGIN_TO_NETWORK_ADDR_AND_NAME = 63;
        public static readonly UInt16 IMPORT_HEADER_USER_LOGIN_REQUIRED = 70;

        public static readonly UInt16 IMPORT_HEADER_REMOTE_SESSION_CURSOR_EVENT = 80;
        public static readonly UInt16 IMPORT_HEADER_REMOTE_SESSION_KEYBOARD_EVENT = 90;

        private UInt16 _PayloadType;
        private UInt32 _PayloadInfoSizeBytes;
        private UInt32 _ReleasedFrameNumber;
        /// <summary>
        /// Fixed at 100 bytes and written whole by ToStream, so bytes no helper touched go out as
        /// zeros or as whatever an earlier helper left there.
        /// </summary>
        private byte[] _PayloadUnionBuffer = new byte[UNION_MAXIMUM_SIZE_BYTES];

        public byte[] PayloadUnionBuffer
        {
            get 
            {
                return _PayloadUnionBuffer; 
            }
        }

        public void ToStream(BinaryWriter writer)
        {
            // Copies the import prefix byte by byte and pads it with zeros to exactly 24 bytes. A
            // 10-element prefix gives 10 bytes then 14 zeros, and any elements past 24 are
            // dropped.
            for (Int32 index = 0; index < HEADER_PREFIX_LENGTH; index++)
            {
                if (index < HeaderPrefixes.HEADER_PREFIX_STANDARD_IMPORT.Length)
                {
                    writer.Write(System.Convert.ToByte(HeaderPrefixes.HEADER_PREFIX_STANDARD_IMPORT[index]));
                }
                else
                {
                    writer.Write(System.Convert.ToByte(0));
                }
            }
            writer.Write(HEADER_VERSION);
            writer.Write(HEADER_SIZE_BYTES);
            writer.Write(HEADER_PROTOCOL_VERSION);
            writer.Write(_PayloadType);
            // The header size is written a second time, widened to a 32-bit value, just before the
            // caller's payload size.
            writer.Write(System.Convert.ToUInt32(HEADER_SIZE_BYTES));
            writer.Write(_PayloadInfoSizeBytes);
            writer.Write(_PayloadUnionBuffer, 0, UNION_MAXIMUM_SIZE_BYTES);

        }

        public Int32 HeaderSizeBytes
        {
            get
            {
                return HEADER_SIZE_BYTES;
            }
        }

        public UInt16 PayloadType
        {
            get
            {
                return _PayloadType;
            }
            set
            {
                _PayloadType = value;
            }
        }

        public UInt32 PayloadInfoSizeBytes
        {
            get
            {
                return _PayloadInfoSizeBytes;
            }
            set
            {
                _PayloadInfoSizeBytes = value;
            }
        }

        /// <summary>
        /// Write-only; stores the slot number low byte first in union bytes 0 and 1, so slot 0x0102
        /// becomes 0x02, 0x01. It shares those bytes with ReleaseFrameNumber and the remote session
        /// helpers.
        /// </summary>
        public UInt16 SlotNumber
        {
            set
            {
                _PayloadUnionBuffer[0] = System.Convert.ToByte(value & 0x00ff);
                _PayloadUnionBuffer[1] = System.Convert.ToByte(value >> 8);
            }
        }

        public UInt32 ReleaseFrameNumber
        {
            get
            {
                return _ReleasedFrameNumber;
            }
            // Keeps the number in a field for the getter and also writes it low byte first into
            // union bytes 0 to 3, so 0x12345678 becomes 78 56 34 12. Setting another union value
            // afterwards changes the buffer but not what the getter returns.
            set
            {
                _ReleasedFrameNumber = value;
                _PayloadUnionBuffer[0] = System.Convert.ToByte(_ReleasedFrameNumber & 0xff);
                _PayloadUnionBuffer[1] = System.Convert.ToByte((_ReleasedFrameNumber >> 8) & 0xff);
                _PayloadUnionBuffer[2] = System.Convert.ToByte((_ReleasedFrameNumber >> 16) & 0xff);
                _PayloadUnionBuffer[3] = System.Convert.ToByte((_ReleasedFrameNumber >> 24) & 0xff);
            }
        }

        /// <summary>
        /// Writes the flag as a 4-byte little-endian 1 or 0 starting at the given offset. An offset
        /// of 97 sets bytes 97 to 99 and then throws IndexOutOfRangeException at byte 100; a
        /// negative offset throws at once.
        /// </summary>
        public void WriteBooleanToPayloadBuffer( Boolean argBoolean, Int32 argByteOffsetOfBoolean )
        {
            UInt32 u4_boolean = argBoolean ? 1u : 0u;
            
            _PayloadUnionBuffer[argByteOffsetOfBoolean] = System.Convert.ToByte(u4_boolean & 0xff);
            _PayloadUnionBuffer[argByteOffsetOfBoolean + 1] = System.Convert.ToByte((u4_boolean >> 8) & 0xff);
            _PayloadUnionBuffer[argByteOffsetOfBoolean + 2] = System.Convert.ToByte((u4_boolean >> 16) & 0xff);
            _PayloadUnionBuffer[argByteOffsetOfBoolean + 3] = System.Convert.ToByte((u4_boolean >> 24) & 0xff);
        }

        /// <summary>
        /// Packs the event type, x and y as three little-endian 16-bit values in bytes 0 to 5;
        /// bytes from 8 onward keep what they held.
        /// </summary>
        public void WriteRemoteSessionCursorEventToUnion( UInt16 cursorEventType, UInt16 cursorX, UInt16 cursorY )
        {
            _PayloadUnionBuffer[0] = System.Convert.ToByte(cursorEventType & 0xFF);
            _PayloadUnionBuffer[1] = System.Convert.ToByte((cursorEventType >>8) & 0xFF);
            _PayloadUnionBuffer[2] = System.Convert.ToByte(cursorX & 0xFF);
            _PayloadUnionBuffer[3] = System.Convert.ToByte((cursorX >> 8) & 0xFF );
            _PayloadUnionBuffer[4] = System.Convert.ToByte(cursorY & 0xFF );
            _PayloadUnionBuffer[5] = System.Convert.ToByte((cursorY >> 8) & 0xFF);
            
            // leave 6-7 empty
            _PayloadUnionBuffer[6] = 0;
            _PayloadUnionBuffer[7] = 0; 
        }

        /// <summary>
        /// Stores the key code low byte first in bytes 0 and 1 and clears bytes 2 to 7, the same
        /// 8-byte span the cursor event uses, so a key written after a cursor event leaves no
        /// cursor data in that span.
        /// </summary>
        public void WriteRemoteSessionKeyboardKeyToUnion( UInt16 key )
        {
            _PayloadUnionBuffer[0] = System.Convert.ToByte(key & 0x00FF);
            _PayloadUnionBuffer[1] = System.Convert.ToByte((key >> 8) & 0x00FF);
            _PayloadUnionBuffer[2] = 0;
            _PayloadUnionBuffer[3] = 0; 
            _PayloadUnionBuffer[4] = 0;
            _PayloadUnionBuffer[5] = 0; 
            _PayloadUnionBuffer[6] = 0;
            _PayloadUnionBuffer[7] = 0; 
        }
    }
}
