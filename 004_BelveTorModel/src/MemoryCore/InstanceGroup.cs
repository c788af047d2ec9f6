/*
 * Reads one instance group from a binary stream and writes it out again as indented tagged text.
 * FromStream reads the group header first, because its TotalInstanceEntries decides how many
 * entries follow, then reads each entry in turn, leaving the reader just past the last one.
 * ToStream nests the header and every entry between <name> and </name> lines and passes the
 * sensor, block indexer and reader on to each entry.
 */
using System;
using System.IO;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// One instance group: the 52-byte group header followed directly by TotalInstanceEntries
    /// instance entries of 24 bytes each.
    /// </summary>
    public class InstanceGroup
    {
        private readonly InstanceGroupHeader _InstanceGroupHeader = new InstanceGroupHeader();
        /// <summary>
        /// Starts as an empty array, so InstanceCount reads 0 rather than failing before FromStream
        /// has run.
        /// </summary>
        private InstanceEntry[] _InstanceEntries = new InstanceEntry[0];

        public InstanceGroup()
        {
        }

        /// <summary>
        /// Reads the group header, then its entries in stream order.
        /// </summary>
        public Boolean FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
            {
                throw new System.ArgumentNullException("binaryReader");
            }

            _InstanceGroupHeader.FromStream(binaryReader);

            // Replaces any entries read before. A count of zero gives an empty array and reads
            // nothing past the header.
            _InstanceEntries = new InstanceEntry[_InstanceGroupHeader.TotalInstanceEntries];
            for (int i = 0; i < _InstanceEntries.Length; ++i)
            {
                _InstanceEntries[i] = new InstanceEntry();
                _InstanceEntries[i].FromStream(binaryReader);
            }
            return true;
        }

        public void ToStream(System.IO.Stream f, Int32 indent, String name, Sensor sensor, BlockIndexer blockIndexer, BinaryReader reader)
        {
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            // Nested lines are indented one step deeper; the step is undone before the closing tag
            // so that it lines up with the opening tag.
            indent++;
            _InstanceGroupHeader.ToStream(f, indent, "InstanceGroupHeader");
            for (int i = 0; i < _InstanceEntries.Length; ++i)
            {
                // Each entry gets its array index both as an argument and in its tag name, such as
                // InstanceEntry_0 and InstanceEntry_1.
                _InstanceEntries[i].ToStream(f, indent, i, "InstanceEntry_" + i.ToString(), sensor, blockIndexer, reader);
            }
            indent--;
            TextStreamFormatter.LineToStream(f, indent, "</" + name + ">", "");
        }

        public InstanceGroupHeader InstanceGroupHeader
        {
            get
            {
                return _InstanceGroupHeader;
            }
        }

        public int InstanceCount
        {
            get
            {
                return _InstanceEntries.Length;
            }
        }

        public InstanceEntry[] InstanceEntries
        {
            get
            {
                return _InstanceEntries;
            }
        }

        /// <summary>
        /// Comes straight from the header, so it reflects the most recent FromStream.
        /// </summary>
        public UInt16 InstanceLifeTimeID
        {
            get
            {
                return _InstanceGroupHeader.InstanceLifeTimeID;
            }
        }
    }
}
