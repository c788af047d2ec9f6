namespace BelveTor.Model.MemoryCore
{
    using System;
    using System.IO;

    /// <summary>
    /// Implements a debug log idle event.
    /// </summary>
    public class DebugLogIdleEvent
    {
        /// <summary>Gets boot number.</summary>
        public UInt32 BootNumber { get; private set; }

        /// <summary>Gets hour counter.</summary>
        public UInt32 HourCounter { get; private set; }

        /// <summary>Gets time stamp.</summary>
        public UInt64 TimeStamp { get; private set; }

        /// <summary>
        /// Populates from a given binary reader.
        /// </summary>
        /// <param name="binaryReader">Binary Reader.</param>
        /// <returns>True on success else false.</returns>
        public bool FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
                throw new ArgumentNullException("binaryReader");

            BootNumber = binaryReader.ReadUInt32();
            HourCounter = binaryReader.ReadUInt32();
            TimeStamp = binaryReader.ReadUInt64();

            return true;
        } // End of FromStream
    } // End of class DebugLogIdleEvent        
} // End of namespace BelveTor.Model.MemoryCore
