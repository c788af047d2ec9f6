/*
 * Identifies payloads by fixed 32-bit codes, grouped into layout hashes, inspection log parts,
 * system log parts and layout mirror dictionaries. Each value repeats the number in the
 * sensor-side name in its trailing comment, so the two must stay equal.
 */
namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// The base type is uint because several codes, such as 0xE0685234 and 0xA594C195, are above
    /// 0x7FFFFFFF and could not be written as int constants.
    /// </summary>
    public enum PayloadType : uint
    {
        #region LoadLayout
        NEXTGEN_DEVICE_LAYOUT_MD5 = 0x3B40ECC2, //PayloadType_NextGen_DeviceLayoutMD5 = 0x3B40ECC2
        NEXTGEN_DEVICE_DICTIONARY_MD5 = 0x14F33ED2, //PayloadType_NextGen_DeviceDictionaryMD5 = 0x14F33ED2
        #endregion LoadLayout

        #region InspectionLogPayloadTypes
        NEXTGEN_INSPECTION_LOG = 0x2F6CA15D, //PayloadType_NextGen_InspectionLog = 0x2F6CA15D
        NEXTGEN_INSPECTION_LOG_DATA = 0x1D46F9F0, //PayloadType_NextGen_InspectionLogData = 0x1D46F9F0
        NEXTGEN_SENSOR_INFO = 0x1A6E9DEB, //PayloadType_NextGen_InspectionLogData_SensorInfo = 0x1A6E9DEB
        NEXTGEN_CAPTURE_PC_INFO = 0xE0685234, //PayloadType_NextGen_InspectionLogData_CapturePCInfo = 0xE0685234
        NEXTGEN_SAVE_PC_INFO = 0xCD718ABD, //PayloadType_NextGen_InspectionLogData_SavePCInfo = 0xCD718ABD
        NEXTGEN_INSPECTION = 0x0DA43BB2, //PayloadType_NextGen_InspectionLogData_Inspection = 0x0DA43BB2
        NEXTGEN_INSPECTION_DATA = 0x2ADDFBA6, //PayloadType_NextGen_InspectionLogData_InspectionData = 0x2ADDFBA6
        NEXTGEN_INSPECTION_CRC = 0x0349F2AD, //PayloadType_NextGen_InspectionLogData_InspectionCRC = 0x0349F2AD
        NEXTGEN_INSPECTION_SLOTNUMBER = 0x5C99D5F9, //PayloadType_NextGen_InspectionLogData_InspectionSlotNumber = 0x5C99D5F9
        #endregion

        #region System Log
        /// <summary>
        /// The system log has one top-level code, followed by codes for its header, event table and
        /// entries.
        /// </summary>
        NEXTGEN_SYSTEM_LOG = 0x26BD0148, //PayloadType_NextGen_SystemLog = 0x26BD0148
        NEXTGEN_SYSTEM_LOG_HEADER = 0x783E17A3, //PayloadType_NextGen_SystemLogData_LogHeader = 0x783E17A3
        NEXTGEN_SYSTEM_LOG_EVENT_TABLE = 0xB837C913, // PayloadType_NextGen_SystemLogData_EventTable = 0xB837C913
        NEXTGEN_SYSTEM_LOG_ENTRIES = 0x52C83263, // PayloadType_NextGen_SystemLogData_LogEntries = 0x52C83263
        #endregion System Log

        #region LayoutMirror
        NEXTGEN_LAYOUT_DICTIONARY = 0xA594C195, //PayloadType_NextGen_LayoutDictionary = 0xA594C195,
        NEXTGEN_DEVICE_DICTIONARY = 0x739B02C2, //PayloadType_NextGen_DeviceDictionary = 0x739B02C2
        #endregion
    };
}
