using System;
using System.IO;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// One memory block: the 44-byte block header and the block's data. The header's data offset
    /// counts from the start of the block header, so data placed right after the header has offset
    /// 44. Instance entries address their payload relative to the data start (Offset).
    /// </summary>
    public class MemoryBlock
    {
        private readonly MemoryBlockHeader _MemoryBlockHeader = new MemoryBlockHeader();
        private long _Offset;

        public MemoryBlock()
        {
        }

        /// <summary>
        /// Reads the header, records where the data starts in the stream, and leaves the stream at
        /// the end of the data.
        /// </summary>
        public Boolean FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
            {
                throw new System.ArgumentNullException("binaryReader");
            }

            long start = binaryReader.BaseStream.Position;
            _MemoryBlockHeader.FromStream(binaryReader);
            _Offset = start + _MemoryBlockHeader.PayloadInfoData.OffsetBytes;
            binaryReader.BaseStream.Position = _Offset + _MemoryBlockHeader.PayloadInfoData.SizeBytes;
            return true;
        }

        public void ToStream(System.IO.Stream f, Int32 indent, String name)
        {
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            indent++;
            _MemoryBlockHeader.ToStream(f, indent, "MemoryBlockHeader");
            TextStreamFormatter.LineToStream(f, indent, "Offset", _Offset.ToString());
            indent--;
            TextStreamFormatter.LineToStream(f, indent, "</" + name + ">", "");
        }

        /// <summary>
        /// The block's unique ID, which instance entries name as their BlockUniqueID.
        /// </summary>
        public UInt16 UniqueID
        {
            get
            {
                return _MemoryBlockHeader.StandardHeader.UniqueID;
            }
        }

        /// <summary>
        /// Stream position of the first data byte.
        /// </summary>
        public long Offset
        {
            get
            {
                return _Offset;
            }
        }
    }
}
