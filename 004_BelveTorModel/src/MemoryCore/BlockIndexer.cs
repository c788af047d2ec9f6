using System;
using System.IO;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// Holds one binary block indexer (header, instance map, data blocks) for either inspection
    /// inputs or outputs.
    /// </summary>
    public class BlockIndexer
    {  
        public static readonly int MAXIMUMN_BLOCKS_PER_INDEXER = 100; 

        public enum BlockIndexerType
        {
            BLOCK_INDEXER_INPUTS,   // Inputs, just after camera capture.
            BLOCK_INDEXER_OUTPUTS,  // Outputs, right after inspection.
        }

        private readonly BlockIndexerType _BlockIndexerType;
        private readonly BlockIndexerHeader _BlockIndexerHeader = new BlockIndexerHeader();
        private readonly InstanceMap _InstanceMap = new InstanceMap();
        private readonly MemoryBlock[] _MemoryBlocks = new MemoryBlock[MAXIMUMN_BLOCKS_PER_INDEXER];


        public BlockIndexer(BlockIndexerType blockIndexerType) 
        {
            _BlockIndexerType = blockIndexerType;
            for (int i = 0; i < MAXIMUMN_BLOCKS_PER_INDEXER; ++i)
                _MemoryBlocks[i] = new MemoryBlock();
        }


        public bool FromStream(BinaryReader binaryReader)
		{
            if (binaryReader == null)
                throw new ArgumentNullException("binaryReader");

            _BlockIndexerHeader.FromStream(binaryReader);

            // Block slots are preallocated; a header claiming more blocks than exist is rejected
            // before any block is read.
            if (_BlockIndexerHeader.TotalDataBlocks > MAXIMUMN_BLOCKS_PER_INDEXER)
                throw new Exception("TotalDataBlocks overflow");

            // Read order must match the stream: header, instance map, then exactly TotalDataBlocks
            // memory blocks.
            _InstanceMap.FromStream(binaryReader);

            for (int i = 0; i < _BlockIndexerHeader.TotalDataBlocks; ++i)
                _MemoryBlocks[i].FromStream(binaryReader);
     
			return true;
		}

        /// <summary>
        /// Export data to a text stream.
        /// This is for additional understanding and debugging.
        /// The structure is laid down in a similar manner to how it is in binary format.
        /// All indexes are indexed to zero.
        /// </summary>
        public void ToStream(Stream f, int indent, string name, Sensor sensor, BinaryReader reader)
        {
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            indent++;

            _BlockIndexerHeader.ToStream(f, indent, "BlockIndexerHeader");
            _InstanceMap.ToStream(f, indent, "InstanceMap", sensor, this, reader);
            for (int i = 0; i < _BlockIndexerHeader.TotalDataBlocks; ++i) 
            {
                _MemoryBlocks[i].ToStream(f, indent, "MemoryBlock_" + i.ToString());
            }

            indent--;
            TextStreamFormatter.LineToStream(f, indent, "</" + name + ">", "");
        }


        /// <summary>
        /// Linear search over the blocks read so far; returns null when no block has that unique
        /// ID.
        /// </summary>
        public MemoryBlock GetMemoryBlock(ushort blockUniqueID) 
        {
            for (int i = 0; i < _BlockIndexerHeader.TotalDataBlocks; ++i) 
            {
                if (_MemoryBlocks[i].UniqueID == blockUniqueID) {
                    return _MemoryBlocks[i];
                }
            }

            return null;
        }


        public BlockIndexerType Type
        {
            get
            {
                return _BlockIndexerType;
            }
        }

        /// <summary>
        /// Grants access to the instance map.
        /// </summary>
        public InstanceMap InstanceMap
        {
            get 
            {
                return _InstanceMap;
            }
        }

        /// <summary>
        /// Reports the number of instance groups in the instance map.
        /// </summary>
        public int GroupCount
        {
            get 
            {
                 return _InstanceMap.InstanceMapHeader.TotalInstanceGroups;
            }
        }
    }
}
