namespace BelveTor.Model.MemoryCore
{
    using System;
    using System.IO;

    /// <summary>
    /// Implements an export header for debug logs.
    /// </summary>
    public class DebugLogExportHeader
    {
        /// <summary>Gets clock susbsystem operating frequency.</summary>
        public UInt64 ClockTicsPerSecond { get; private set; }

        /// <summary>Gets byte count of one export log entry.</summary>
        public UInt32 LogEntrySize { get; private set; }

        /// <summary>
        /// Populates from a given binary reader.
        /// </summary>
        /// <param name="binaryReader">Binary Reader.</param>
        /// <returns>True on success else false.</returns>
        public bool FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
                throw new ArgumentNullException("binaryReader");

            // Offset = 0:
            ClockTicsPerSecond = binaryReader.ReadUInt64();

            // Offset = 8:
            LogEntrySize = binaryReader.ReadUInt32();

            return true;
        } // End of FromStream
    } // End of class DebugLogExportHeader        
} // End of namespace BelveTor.Model.MemoryCore
