using System;
using System.Collections.Generic;
using System.IO;

namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// A table of contents with its payloads, as stored in log files. Layout (little-endian):
    /// header (overall payload type, overall payload version, entry count: 3 x UInt32), then one
    /// 20-byte entry per payload (type, version, instance, offset, size: 5 x UInt32), then the
    /// payload bytes. Offsets count from the start of the header.
    /// </summary>
    public class TOCDataSet
    {
        /// <summary>Size of the header in bytes.</summary>
        private const int HEADER_SIZE_BYTES = 12;

        /// <summary>Size of one table entry in bytes.</summary>
        private const int ENTRY_SIZE_BYTES = 20;

        /// <summary>
        /// The header: what the whole data set holds.
        /// </summary>
        public class TOCHeader
        {
            public PayloadType OverallPayloadType { get; set; }
            public UInt32 OverallPayloadVersion { get; set; }
        }

        /// <summary>
        /// One table entry and its payload.
        /// </summary>
        private class TOCEntry
        {
            public PayloadType PayloadType { get; set; }
            public UInt32 PayloadVersion { get; set; }
            public UInt32 PayloadInstance { get; set; }
            public byte[] Data { get; set; }
        }

        private readonly TOCHeader _Header = new TOCHeader();
        private readonly List<TOCEntry> _Entries = new List<TOCEntry>();

        public TOCDataSet(PayloadType overallPayloadType, UInt32 overallPayloadVersion)
        {
            _Header.OverallPayloadType = overallPayloadType;
            _Header.OverallPayloadVersion = overallPayloadVersion;
        }

        public TOCHeader Header
        {
            get { return _Header; }
        }

        /// <summary>
        /// Adds a payload; entries are written in the order added.
        /// </summary>
        public void AddEntry(PayloadType payloadType, UInt32 payloadVersion, UInt32 payloadInstance, byte[] data)
        {
            _Entries.Add(new TOCEntry { PayloadType = payloadType, PayloadVersion = payloadVersion, PayloadInstance = payloadInstance, Data = data });
        }

        /// <summary>
        /// The data of the first entry of the given type, or null when there is none.
        /// </summary>
        public byte[] this[PayloadType payloadType]
        {
            get
            {
                foreach (TOCEntry entry in _Entries)
                {
                    if (entry.PayloadType == payloadType)
                        return entry.Data;
                }
                return null;
            }
        }

        /// <summary>
        /// Writes header, table and payloads at the writer's position.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write((UInt32)_Header.OverallPayloadType);
            writer.Write(_Header.OverallPayloadVersion);
            writer.Write((UInt32)_Entries.Count);

            UInt32 offset = (UInt32)(HEADER_SIZE_BYTES + ENTRY_SIZE_BYTES * _Entries.Count);
            foreach (TOCEntry entry in _Entries)
            {
                UInt32 size = (UInt32)entry.Data.Length;
                writer.Write((UInt32)entry.PayloadType);
                writer.Write(entry.PayloadVersion);
                writer.Write(entry.PayloadInstance);
                writer.Write(offset);
                writer.Write(size);
                offset += size;
            }

            foreach (TOCEntry entry in _Entries)
            {
                writer.Write(entry.Data);
            }
        }

        /// <summary>
        /// Reads a data set starting at the reader's position; the reader is left after the last
        /// payload read.
        /// </summary>
        public static TOCDataSet Read(BinaryReader reader)
        {
            long start = reader.BaseStream.Position;

            PayloadType overallPayloadType = (PayloadType)reader.ReadUInt32();
            UInt32 overallPayloadVersion = reader.ReadUInt32();
            UInt32 count = reader.ReadUInt32();

            TOCDataSet dataSet = new TOCDataSet(overallPayloadType, overallPayloadVersion);
            List<UInt32[]> table = new List<UInt32[]>();
            for (UInt32 i = 0; i < count; i++)
            {
                table.Add(new UInt32[] { reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadUInt32() });
            }

            foreach (UInt32[] item in table)
            {
                reader.BaseStream.Position = start + item[3];
                dataSet.AddEntry((PayloadType)item[0], item[1], item[2], reader.ReadBytes((int)item[4]));
            }

            return dataSet;
        }
    }
}
