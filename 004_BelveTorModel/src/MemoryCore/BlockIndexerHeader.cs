/*
 * Decodes a fixed-layout binary header from a BinaryReader and can dump it as indented, tag-style
 * text. FromStream reads a standard block header, two 16-bit counters and two offset/size pairs in
 * that order, so the reader must be positioned at the header's first byte. ToStream reports the
 * same fields in the same order. The nested header objects are created once with the instance and
 * refilled in place on each read.
 */
using System;
using System.IO;

using BelveTor.Model;

namespace BelveTor.Model.MemoryCore
{
    public class BlockIndexerHeader 
    {
        private UInt16 _TotalDataBlocks;
        private UInt16 _Reserved;
        private StandardBlockHeader _StandardHeader = new StandardBlockHeader();
        private PayloadInfoHeader _PayloadInfoMap = new PayloadInfoHeader();
        private PayloadInfoHeader _PayloadInfoDataBlocks = new PayloadInfoHeader();

        public BlockIndexerHeader()
        {
        }

        /// <summary>
        /// Consumes 56 bytes: 36 for the standard header, 2 for each 16-bit field and 8 for each
        /// payload info pair. The read order mirrors the stored layout, so reordering these lines
        /// would shift every later field. Always returns true; if the stream ends early, ReadUInt16
        /// throws EndOfStreamException instead.
        /// </summary>
        public Boolean FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
            {
                throw new System.ArgumentNullException("binaryReader");
            }

            _StandardHeader.FromStream(binaryReader);
            _TotalDataBlocks = binaryReader.ReadUInt16();
            _Reserved = binaryReader.ReadUInt16();
            _PayloadInfoMap.FromStream(binaryReader);
            _PayloadInfoDataBlocks.FromStream(binaryReader);

            return true;
        }

        public void ToStream(System.IO.Stream f, Int32 indent, String name)
        {

            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            // indent is a local copy, so raising it here only indents the child lines, and the
            // decrement below restores it for the closing tag.
            indent++;
            _StandardHeader.ToStream(f, indent, "StandardHeader");
            TextStreamFormatter.LineToStream(f, indent, "TotalDataBlocks", _TotalDataBlocks.ToString());
            TextStreamFormatter.LineToStream(f, indent, "Reserved", _Reserved.ToString());
            _PayloadInfoMap.ToStream(f, indent, "PayloadInfoMap");
            _PayloadInfoDataBlocks.ToStream(f, indent, "PayloadInfoDataBlocks");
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

        public UInt16 TotalDataBlocks
        {
            get
            {
                return _TotalDataBlocks;
            }
        }

        public UInt16 Reserved
        {
            get
            {
                return _Reserved;
            }
        }

        public PayloadInfoHeader PayloadInfoMap
        {
            get
            {
                return _PayloadInfoMap;
            }
        }

        public PayloadInfoHeader PayloadInfoDataBlocks
        {
            get
            {
                return _PayloadInfoDataBlocks;
            }
        }
    }
}
