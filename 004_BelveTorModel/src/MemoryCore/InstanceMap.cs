using System;
using System.IO;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// Instance map of one block indexer: the 48-byte map header followed directly by
    /// TotalInstanceGroups instance groups. Group 0 is the static (global) group; the other groups
    /// are indexed by tool.
    /// </summary>
    public class InstanceMap
    {
        private readonly InstanceMapHeader _InstanceMapHeader = new InstanceMapHeader();
        private InstanceGroup[] _InstanceGroups = new InstanceGroup[0];

        public InstanceMap()
        {
        }

        /// <summary>
        /// Reads the map header, then each group in stream order.
        /// </summary>
        public Boolean FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
            {
                throw new System.ArgumentNullException("binaryReader");
            }

            _InstanceMapHeader.FromStream(binaryReader);

            _InstanceGroups = new InstanceGroup[_InstanceMapHeader.TotalInstanceGroups];
            for (int i = 0; i < _InstanceGroups.Length; ++i)
            {
                _InstanceGroups[i] = new InstanceGroup();
                _InstanceGroups[i].FromStream(binaryReader);
            }
            return true;
        }

        public void ToStream(System.IO.Stream f, Int32 indent, String name, Sensor sensor, BlockIndexer blockIndexer, BinaryReader reader)
        {
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            indent++;
            _InstanceMapHeader.ToStream(f, indent, "InstanceMapHeader");
            for (int i = 0; i < _InstanceGroups.Length; ++i)
            {
                _InstanceGroups[i].ToStream(f, indent, "InstanceGroup_" + i.ToString(), sensor, blockIndexer, reader);
            }
            indent--;
            TextStreamFormatter.LineToStream(f, indent, "</" + name + ">", "");
        }

        /// <summary>
        /// Returns the group whose header carries the given instance index, or null when no group
        /// has it.
        /// </summary>
        public InstanceGroup LookupInstanceGroup(UInt16 instanceIndex)
        {
            foreach (InstanceGroup instanceGroup in _InstanceGroups)
            {
                if (instanceGroup.InstanceGroupHeader.InstanceIndex == instanceIndex)
                    return instanceGroup;
            }
            return null;
        }

        public InstanceMapHeader InstanceMapHeader
        {
            get
            {
                return _InstanceMapHeader;
            }
        }

        /// <summary>
        /// The groups in stream order; the position in this array is the tool index.
        /// </summary>
        public InstanceGroup[] InstanceGroups
        {
            get
            {
                return _InstanceGroups;
            }
        }
    }
}
