/*
 * Decodes the 36-byte header that starts each block: a 24-byte prefix followed by six 16-bit
 * fields for version, size, unique ID, owner ID, array index and a reserved value. The other
 * headers in this namespace embed one and read it first, so its length fixes where their own
 * fields begin. The prefix buffer is allocated once and refilled by each read.
 */
using System;
using System.IO;

using BelveTor.Model;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.MemoryCore
{
    public class StandardBlockHeader
    {
        public static readonly UInt32 STANDARD_BLOCK_HEADER_MAX_PREFIX_LENGTH = 24;

        private UInt16 _Version;
        private UInt16 _Size;
        private UInt16 _UniqueID;
        private UInt16 _OwnerID;
        private UInt16 _ArrayIndex;
        private UInt16 _Reserved;
        /// <summary>
        /// Allocated at the full 24-byte length so a read can fill it in place. The Prefix property
        /// hands out this same array, so a later FromStream changes what earlier callers see.
        /// </summary>
        private Byte[] _Prefix = new Byte[STANDARD_BLOCK_HEADER_MAX_PREFIX_LENGTH];

        public StandardBlockHeader()
        {
        }

        public Boolean FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
            {
                throw new System.ArgumentNullException("binaryReader");
            }

            // Fills the prefix in place. The six 16-bit fields follow directly after it, so
            // changing the prefix length would shift all of them.
            binaryReader.Read(_Prefix, 0, Convert.ToInt32(STANDARD_BLOCK_HEADER_MAX_PREFIX_LENGTH));
            
            _Version = binaryReader.ReadUInt16();
            _Size = binaryReader.ReadUInt16();
            _UniqueID = binaryReader.ReadUInt16();
            _OwnerID = binaryReader.ReadUInt16();
            _ArrayIndex = binaryReader.ReadUInt16();
            _Reserved = binaryReader.ReadUInt16();

            return true;
        }

        /// <summary>
        /// Only the six numeric fields are written; the prefix bytes do not appear in the text
        /// output.
        /// </summary>
        public void ToStream(System.IO.Stream f, Int32 indent, String name)
        {
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            indent++;
            TextStreamFormatter.LineToStream(f, indent, "Version", _Version.ToString());
            TextStreamFormatter.LineToStream(f, indent, "Size", _Size.ToString());
            TextStreamFormatter.LineToStream(f, indent, "UniqueID", _UniqueID.ToString());
            TextStreamFormatter.LineToStream(f, indent, "OwnerID", _OwnerID.ToString());
            TextStreamFormatter.LineToStream(f, indent, "ArrayIndex", _ArrayIndex.ToString());
            TextStreamFormatter.LineToStream(f, indent, "Reserved", _Reserved.ToString());
            indent--;
            TextStreamFormatter.LineToStream(f, indent, "</" + name + ">", "");
        }

        public Byte[] Prefix
        {
            get
            {
                return _Prefix;
            }
        }

        public UInt16 Version
        {
            get
            {
                return _Version;
            }
        }

        public UInt16 Size
        {
            get
            {
                return _Size;
            }
        }

        public UInt16 UniqueID
        {
            get
            {
                return _UniqueID;
            }
        }

        public UInt16 OwnerID
        {
            get
            {
                return _OwnerID;
            }
        }

        public UInt16 ArrayIndex
        {
            get
            {
                return _ArrayIndex;
            }
        }

        public UInt16 Reserved
        {
            get
            {
                return _Reserved;
            }
        }

    }
}
