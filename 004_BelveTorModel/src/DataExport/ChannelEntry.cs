namespace BelveTor.Model.DataExport
{
    using System;
    using System.IO;
    using System.Text;
    using BelveTor.Model.MemoryCore;

    /// <summary>
    /// One entry of a channel definition map: the scope of the exported data and the inspection
    /// slot and tool name it is filtered on. Each entry is 38 bytes, so a section's
    /// ChannelEntrySizeBytes is 38: the scope as a 4-byte value, the inspection slot number as 2
    /// bytes, then the tool name as 32 ASCII bytes padded with zeros.
    /// </summary>
    public class ChannelEntry
    {
        private const int TOOL_NAME_SIZE = 32;

        private Int32 _EntryScope;

        private UInt16 _FilterInspectionSlotNumber;

        private string _FilterToolName = string.Empty;

        /// <summary>Gets the scope of the exported data.</summary>
        public ChannelDataScopeType EntryScope
        {
            get
            {
                return (ChannelDataScopeType)_EntryScope;
            }
        }

        /// <summary>Gets the inspection slot number the entry is filtered on.</summary>
        public UInt16 FilterInspectionSlotNumber
        {
            get
            {
                return _FilterInspectionSlotNumber;
            }
        }

        /// <summary>Gets the tool name the entry is filtered on.</summary>
        public string FilterToolName
        {
            get
            {
                return _FilterToolName;
            }
        }

        /// <summary>
        /// Populates from a given binary reader.
        /// </summary>
        /// <param name="binaryReader">Binary Reader.</param>
        /// <returns>True on success else false.</returns>
        public bool FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
                throw new ArgumentNullException("binaryReader");

            _EntryScope = binaryReader.ReadInt32();
            _FilterInspectionSlotNumber = binaryReader.ReadUInt16();
            _FilterToolName = Encoding.ASCII.GetString(binaryReader.ReadBytes(TOOL_NAME_SIZE)).Trim('\0');

            return true;
        } // End of FromStream

        /// <summary>
        /// Populates to a given binary writer.
        /// </summary>
        /// <param name="binaryWriter">Destination writer.</param>
        /// <returns>True on success else false.</returns>
        public bool ToStream(BinaryWriter binaryWriter)
        {
            if (binaryWriter == null)
                throw new ArgumentNullException("binaryWriter");

            byte[] toolName = Encoding.ASCII.GetBytes(_FilterToolName);
            Array.Resize(ref toolName, TOOL_NAME_SIZE);

            binaryWriter.Write(_EntryScope);
            binaryWriter.Write(_FilterInspectionSlotNumber);
            binaryWriter.Write(toolName);

            return true;
        } // End of ToStream
    } // End of class ChannelEntry
} // End of namespace BelveTor.Model.DataExport
