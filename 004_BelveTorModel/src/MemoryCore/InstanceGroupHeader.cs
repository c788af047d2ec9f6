/*
 * Decodes a binary header holding a standard block header, four 16-bit fields about an instance
 * group and one offset/size pair for its entries, and writes them out as indented tag-style text.
 * FromStream must start at the header's first byte because each field is read in layout order.
 * ToStream reports the values from the last read, which are all zeros before any read.
 */
using System;
using System.IO;

using BelveTor.Model;

namespace BelveTor.Model.MemoryCore
{
    public class InstanceGroupHeader
    {
        private UInt16 _InstanceTypeID;
        private UInt16 _InstanceIndex;
        private UInt16 _TotalInstanceEntries;
        private UInt16 _InstanceLifeTimeID;
        private StandardBlockHeader _StandardHeader = new StandardBlockHeader();
        private PayloadInfoHeader _PayloadInfoEntries = new PayloadInfoHeader();

        public InstanceGroupHeader()
        {
        }

        /// <summary>
        /// Consumes 52 bytes: 36 for the standard header, 8 for the four 16-bit fields and 8 for
        /// the entries' offset/size pair. Unlike InstanceMapHeader, no reserved field sits between
        /// the counters and the payload info.
        /// </summary>
        public Boolean FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
            {
                throw new System.ArgumentNullException("binaryReader");
            }

            _StandardHeader.FromStream(binaryReader);
            _InstanceTypeID = binaryReader.ReadUInt16();
            _InstanceIndex = binaryReader.ReadUInt16();
            _TotalInstanceEntries = binaryReader.ReadUInt16();
            _InstanceLifeTimeID = binaryReader.ReadUInt16();
            _PayloadInfoEntries.FromStream(binaryReader);
            return true;
        }

        public void ToStream(System.IO.Stream f, Int32 indent, String name)
        {
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            // The level is raised only for the child lines; the nested headers receive the raised
            // level and add their own tags at it.
            indent++;
            _StandardHeader.ToStream(f, indent, "StandardHeader");
            TextStreamFormatter.LineToStream(f, indent, "InstanceTypeID", _InstanceTypeID.ToString());
            TextStreamFormatter.LineToStream(f, indent, "InstanceIndex", _InstanceIndex.ToString());
            TextStreamFormatter.LineToStream(f, indent, "TotalInstanceEntries", _TotalInstanceEntries.ToString());
            TextStreamFormatter.LineToStream(f, indent, "InstanceLifeTimeID", _InstanceLifeTimeID.ToString());
            _PayloadInfoEntries.ToStream(f, indent, "PayloadInfoEntries");
            indent--;
            TextStreamFormatter.LineToStream(f, indent, "</" + name + ">", "");
        }

        public StandardBlockHeader StandardHeader
        {
            get
            {
                return _StandardHeader;
            }
        }

        public UInt16 InstanceTypeID
        {
            get
            {
                return _InstanceTypeID;
            }
        }

        public UInt16 InstanceIndex
        {
            get
            {
                return _InstanceIndex;
            }
        }

        public UInt16 TotalInstanceEntries
        {
            get
            {
                return _TotalInstanceEntries;
            }
        }

        public UInt16 InstanceLifeTimeID
        {
            get
            {
                return _InstanceLifeTimeID;
            }
        }

        public PayloadInfoHeader PayloadInfoEntries
        {
            get
            {
                return _PayloadInfoEntries;
            }
        }
    }
}
