/*
 * Reads a binary header made of a standard block header, a 16-bit group count, a 16-bit reserved
 * field and an offset/size pair for the groups, and renders it as indented tag-style text. The
 * read order fixes the layout, so the reader must sit at the header's first byte.
 */
using System;
using System.IO;

using BelveTor.Model;

namespace BelveTor.Model.MemoryCore
{
    public class InstanceMapHeader
    {
        private UInt16 _TotalInstanceGroups;
        private UInt16 _Reserved;
        private StandardBlockHeader _StandardHeader = new StandardBlockHeader();
        private PayloadInfoHeader _PayloadInfoGroups = new PayloadInfoHeader();

        public InstanceMapHeader()
        {
        }

        /// <summary>
        /// Consumes 48 bytes: 36 for the standard header, 2 for the group count, 2 for the reserved
        /// field and 8 for the payload info. The reserved field must still be read, because
        /// skipping it would misalign the payload pair.
        /// </summary>
        public Boolean FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
            {
                throw new System.ArgumentNullException("binaryReader");
            }

            _StandardHeader.FromStream(binaryReader);
            _TotalInstanceGroups = binaryReader.ReadUInt16();
            _Reserved = binaryReader.ReadUInt16();
            _PayloadInfoGroups.FromStream(binaryReader);
            return true;
        }

        public void ToStream(System.IO.Stream f, Int32 indent, String name)
        {
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            indent++;
            _StandardHeader.ToStream(f, indent, "StandardHeader");
            TextStreamFormatter.LineToStream(f, indent, "TotalInstanceGroups", _TotalInstanceGroups.ToString());
            TextStreamFormatter.LineToStream(f, indent, "Reserved", _Reserved.ToString());
            _PayloadInfoGroups.ToStream(f, indent, "PayloadInfoGroups");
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

        public UInt16 TotalInstanceGroups
        {
            get
            {
                return _TotalInstanceGroups;
            }
        }

        public UInt16 Reserved
        {
            get
            {
                return _Reserved;
            }
        }

        public PayloadInfoHeader PayloadInfoGroups
        {
            get
            {
                return _PayloadInfoGroups;
            }
        }
    }
}
