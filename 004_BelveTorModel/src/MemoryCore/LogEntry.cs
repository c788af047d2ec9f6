namespace BelveTor.Model.MemoryCore
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Languages;

    /// <summary>
    /// Implements a log entry.
    /// </summary>
    public class LogEntry
    {
        /// <summary>Size in bits not including Strings.</summary>
        public const int SIZE_BITS_NO_STRINGS = 608;

        /// <summary>
        /// Event IDs 1 and 2 mark debug log entries, which use a different payload layout.
        /// </summary>
        private const int DBGLOG_INFO_EVENTID = 1;

        private const int DBGLOG_ERROR_EVENTID = 2;

        /// <summary>
        /// Inspection number value meaning no inspection applies.
        /// </summary>
        private const int INSPNUM_NA = 65535;

        /// <summary>
        /// Module ID value meaning no module applies.
        /// </summary>
        private const int MODULEID_NA = 0;

        /// <summary>
        /// Event data area width in bytes for non-debug entries.
        /// </summary>
        private const byte DEBUG_LOG_MIN_EVENT_DATA_SIZE = 200;

        private const byte DEBUG_LOG_STRING_BUF_LENGTH = 90;

        public const byte DEBUG_LOG_STRING_BUF_LENGTH_BYTES = 180;

        private const byte DEBUG_LOG_TOOL_NAME_BUF_LENGTH = 32;

        /// <summary>
        /// Tool name area width in bytes: 32 two-byte characters.
        /// </summary>
        private const byte DEBUG_LOG_TOOL_NAME_BUF_LENGTH_BYTES = 64;

        /// <summary>Size of one log entry in bytes.</summary>
        public const int SIZE_BYTES = 340;

        /// <summary>
        /// Event data types (DataType) that need dictionary look-ups before formatting; the values
        /// are the firmware's data type IDs, as in the event table's DataTypes enumeration.
        /// </summary>
        public enum DataTypes
        {
            DATATYPE_ENUM = 8,
            DATATYPE_MEASURE_TOOL_NODE_REFERENCE = 18,
            DATATYPE_DIO = 21,
        }

        /// <summary>
        /// Source tool types (ToolType), numbered from 0 in this order by the firmware.
        /// </summary>
        public enum ToolTypes
        {
            SVCUNKNOWN,
            SVCSENSOR,
            SVCTOOLBAR,
            SVCTOOLBAREX,
            SVCDINPUT,
            SVCACQUISITION,
            SVCINPUTVIDEO,
            SVCDSERVER,
            SVCDRESULTS,
            SVCIOTOOL,
            SVCSERIALCONFIG,
            SVCAPPCONTROL,
            SVCSERIALOUT,
            SVCEXTVARIABLEIN,
            SVCDIAGNOSTIC,
            SVCS2CBINBLOB,
            SVCS2CUISTRINGS,
            SVCPINTOOL,
            SVCDBLOB,
            SVCEXTVARIABLEOUT,
            SVCDPHOTOCAPTURE,
        }

        private List<TextKey> _CustomTextKeyList = new List<TextKey>();

        // Offset = 0:

        /// <summary>Gets index of this log entry.</summary>
        public UInt32 LogIndex { get; private set; }

        /// <summary>Gets boot number.</summary>
        public UInt32 BootNumber { get; private set; }

        /// <summary>Gets number of hours since boot.</summary>
        public UInt32 HourCounter { get; private set; }

        /// <summary>Gets Time stamp.</summary>
        public UInt64 TimeStamp { get; private set; }

        // Offset = 16:

        /// <summary>Gets SNTP time stamp.</summary>
        public UInt64 SNTP { get; private set; }
        
        // Offset = 24:

        /// <summary>Gets event identifier.</summary>
        public UInt32 EventId { get; private set; }

        /// <summary>Gets module identifier.</summary>
        public UInt32 ModuleId { get; private set; }

        /// <summary>Gets task priority.</summary>
        public UInt16 TaskPriority { get; private set; }

        /// <summary>Gets parameter change source.</summary>
        public UInt16 ParamChgSrc { get; private set; }

        /// <summary>Gets user profile.</summary>
        public UInt16 UserProfile { get; private set; }

        /// <summary>Gets inspection number.</summary>
        public UInt16 InspectionNumber { get; private set; }

        /// <summary>Gets frame number.</summary>
        public UInt32 FrameNumber { get; private set; }

        /// <summary>Gets instance index.</summary>
        public UInt16 InstanceIndex { get; private set; }

        /// <summary>Gets tool type.</summary>
        public UInt16 ToolType { get; private set; }

        /// <summary>Gets data type.</summary>
        public UInt16 DataType { get; private set; }

        /// <summary>Gets VCI identifier.</summary>
        public UInt16 VciId { get; private set; }

        /// <summary>Gets data units spatial.</summary>
        public byte DataUnitsSpatial { get; private set; }

        /// <summary>Gets data units time.</summary>
        public byte DataUnitsTime { get; private set; }

        /// <summary>Gets data units angle.</summary>
        public byte DataUnitsAngle { get; private set; }

        /// <summary>Gets data units percent.</summary>
        public byte DataUnitsPercent { get; private set; }

        /// <summary>Gets data units intensity.</summary>
        public byte DataUnitsIntensity { get; private set; }

        /// <summary>Gets data units reserved1.</summary>
        public byte DataUnitsReserved1 { get; private set; }

        /// <summary>Gets data units reserved2.</summary>
        public byte DataUnitsReserved2 { get; private set; }

        /// <summary>Gets data units reserved3.</summary>
        public byte DataUnitsReserved3 { get; private set; }

        /// <summary>Gets reserved0.</summary>
        public UInt32 Reserved0 { get; private set; }

        /// <summary>Gets reserved1.</summary>
        public UInt32 Reserved1 { get; private set; }

        /// <summary>Gets reserved2.</summary>
        public UInt32 Reserved2 { get; private set; }

        /// <summary>Data.</summary>
        public Byte[] Data { get; private set; }

        /// <summary>Tool name.</summary>
        public Byte[] ToolName { get; private set; }

        /// <summary>Gets or sets custom text key.</summary>
        public TextKey CustomTextKey { get; set; }

        /// <summary>Gets or sets custom type text key.</summary>
        public TextKey CustomTypeTextKey { get; set; }

        /// <summary>Gets custom text key list.</summary>
        public List<TextKey> CustomTextKeyList
        {
            get
            {
                return _CustomTextKeyList;
            }
        }

        /// <summary>
        /// Populates from a given binary reader.
        /// </summary>
        /// <param name="binaryReader">Binary Reader.</param>
        public void FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
                throw new ArgumentNullException("binaryReader");

            // Start position is recorded but not used to check the number of bytes read.
            long start = binaryReader.BaseStream.Position;

            // Offset = 0:
            LogIndex = binaryReader.ReadUInt32();
            BootNumber = binaryReader.ReadUInt32();
            HourCounter = binaryReader.ReadUInt32();
            TimeStamp = binaryReader.ReadUInt64();

            // Offset = 16:
            SNTP = binaryReader.ReadUInt64();

            // Offset = 24:
            EventId = binaryReader.ReadUInt32();
            ModuleId = binaryReader.ReadUInt32();
            TaskPriority = binaryReader.ReadUInt16();
            ParamChgSrc = binaryReader.ReadUInt16();
            UserProfile = binaryReader.ReadUInt16();
            InspectionNumber = binaryReader.ReadUInt16();
            FrameNumber = binaryReader.ReadUInt32();
            InstanceIndex = binaryReader.ReadUInt16();
            ToolType = binaryReader.ReadUInt16();
            DataType = binaryReader.ReadUInt16();
            VciId = binaryReader.ReadUInt16();
            DataUnitsSpatial = binaryReader.ReadByte();
            DataUnitsTime = binaryReader.ReadByte();
            DataUnitsAngle = binaryReader.ReadByte();
            DataUnitsPercent = binaryReader.ReadByte();
            DataUnitsIntensity = binaryReader.ReadByte();
            DataUnitsReserved1 = binaryReader.ReadByte();
            DataUnitsReserved2 = binaryReader.ReadByte();
            DataUnitsReserved3 = binaryReader.ReadByte();
            Reserved0 = binaryReader.ReadUInt32();
            Reserved1 = binaryReader.ReadUInt32();
            Reserved2 = binaryReader.ReadUInt32();

            // IsDebugLog depends on EventId, so the event ID must be read before the payload is
            // split.
            if (IsDebugLog == false)
            {
                // Non-debug payload is 200 bytes of data followed by a 64-byte tool name, 264
                // bytes in total.
                Data = binaryReader.ReadBytes(DEBUG_LOG_MIN_EVENT_DATA_SIZE);
                ToolName = binaryReader.ReadBytes(DEBUG_LOG_TOOL_NAME_BUF_LENGTH_BYTES);
            }
            else
            {
                // All of DebugLog EventData consists of 2 chars * 90 length + 2 terminating = 182 bytes
                //  then pad up to 200 bytes to align with ToolName
                Data = binaryReader.ReadBytes(DEBUG_LOG_MIN_EVENT_DATA_SIZE + DEBUG_LOG_TOOL_NAME_BUF_LENGTH_BYTES);
            }
        } // End of FromStream

        /// <summary>
        /// Populates to a given binary writer.
        /// </summary>
        /// <param name="binaryWriter">Destination writer.</param>
        public void ToStream(BinaryWriter binaryWriter)
        {
            // Mirrors FromStream so that a written entry is exactly SIZE_BYTES long and reads back
            // the same.
            if (binaryWriter == null)
                throw new ArgumentNullException("binaryWriter");

            long start = binaryWriter.BaseStream.Position;

            // Offset = 0:
            binaryWriter.Write(LogIndex);
            binaryWriter.Write(BootNumber);
            binaryWriter.Write(HourCounter);
            binaryWriter.Write(TimeStamp);

            // Offset = 16:
            binaryWriter.Write(SNTP);

            // Offset = 24:
            binaryWriter.Write(EventId);
            binaryWriter.Write(ModuleId);
            binaryWriter.Write(TaskPriority);
            binaryWriter.Write(ParamChgSrc);
            binaryWriter.Write(UserProfile);
            binaryWriter.Write(InspectionNumber);
            binaryWriter.Write(FrameNumber);
            binaryWriter.Write(InstanceIndex);
            binaryWriter.Write(ToolType);
            binaryWriter.Write(DataType);
            binaryWriter.Write(VciId);
            binaryWriter.Write(DataUnitsSpatial);
            binaryWriter.Write(DataUnitsTime);
            binaryWriter.Write(DataUnitsAngle);
            binaryWriter.Write(DataUnitsPercent);
            binaryWriter.Write(DataUnitsIntensity);
            binaryWriter.Write(DataUnitsReserved1);
            binaryWriter.Write(DataUnitsReserved2);
            binaryWriter.Write(DataUnitsReserved3);
            binaryWriter.Write(Reserved0);
            binaryWriter.Write(Reserved1);
            binaryWriter.Write(Reserved2);

            if (IsDebugLog == false)
            {
                // A null buffer is written as zeros; longer buffers are cut and shorter ones
                // zero-padded to the fixed width.
                byte[] data = Data ?? new Byte[0];
                Array.Resize(ref data, DEBUG_LOG_MIN_EVENT_DATA_SIZE);
                binaryWriter.Write(data);

                byte[] toolName = ToolName ?? new Byte[0];
                Array.Resize(ref toolName, DEBUG_LOG_TOOL_NAME_BUF_LENGTH_BYTES);
                binaryWriter.Write(toolName);
            }
            else
            {
                // Debug logs don't have the ToolName data, so extend byte[] array
                byte[] data = Data ?? new Byte[0];
                // Debug entries write a single 264-byte block, matching the single read in
                // FromStream.
                Array.Resize(ref data, DEBUG_LOG_MIN_EVENT_DATA_SIZE + DEBUG_LOG_TOOL_NAME_BUF_LENGTH_BYTES);
                binaryWriter.Write(data);
            }
        } // End of ToStream

        /// <summary>Gets boolean, Is it Debug Log.</summary>
        public bool IsDebugLog
        {
            get
            {
                // True only for event IDs 1 and 2.
                return (IsDebugLogInfo || IsDebugLogError);
            }
        }

        /// <summary>Gets boolean, Is it Debug Log Info.</summary>
        public bool IsDebugLogInfo
        {
            get
            {
                return (EventId == DBGLOG_INFO_EVENTID);
            }
        }

        /// <summary>Gets boolean, Is it Debug Log Error.</summary>
        public bool IsDebugLogError
        {
            get
            {
                return (EventId == DBGLOG_ERROR_EVENTID);
            }
        }

        /// <summary>Gets boolean, Is inspection number valid.</summary>
        public bool InspectionNumberIsValid
        {
            get
            {
                return (InspectionNumber != INSPNUM_NA);
            }
        }

        /// <summary>Gets boolean, Is module id valid.</summary>
        public bool ModuleIdIsValid
        {
            get
            {
                return (ModuleId != MODULEID_NA);
            }
        }
    } // End of class LogEntry
} // End of namespace BelveTor.Model.MemoryCore
