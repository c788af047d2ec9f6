/*
 * Pairs a standard block header with a single offset/size pair, read in that order from a
 * BinaryReader and written out as indented tag-style text.
 */
using System;
using System.IO;

using BelveTor.Model;

namespace BelveTor.Model.MemoryCore
{
    public class MemoryBlockHeader
    {
        private StandardBlockHeader _StandardHeader = new StandardBlockHeader();
        private PayloadInfoHeader _PayloadInfoData = new PayloadInfoHeader();

        public MemoryBlockHeader()
        {
        }

        /// <summary>
        /// Consumes 44 bytes: 36 for the standard header followed by 8 for the data's offset and
        /// size. Swapping the two reads would decode the prefix bytes as the offset.
        /// </summary>
        public Boolean FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
            {
                throw new System.ArgumentNullException("binaryReader");
            }

            _StandardHeader.FromStream(binaryReader);
            _PayloadInfoData.FromStream(binaryReader);
            return true;
        }

        public void ToStream(System.IO.Stream f, Int32 indent, String name)
        {
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            indent++;
            _StandardHeader.ToStream(f, indent, "StandardBlockHeader");
            // In the text output the payload pair is labelled DataBlocks rather than with the
            // property name.
            _PayloadInfoData.ToStream(f, indent, "DataBlocks");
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

        public PayloadInfoHeader PayloadInfoData
        {
            get
            {
                return _PayloadInfoData;
            }
        }
    }
}
