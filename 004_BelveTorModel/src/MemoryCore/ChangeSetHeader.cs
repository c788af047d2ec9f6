namespace BelveTor.Model.MemoryCore
{
    using System;
    using System.IO;
    using System.Reflection;
    using log4net;

    /// <summary>
    /// Implements a header for a change set.
    /// </summary>
    public class ChangeSetHeader
    {
        /// <summary>log4net object.</summary>
        // ReSharper disable once UnusedMember.Local
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>The block indexer inputs.</summary>
        private BlockIndexer _BlockIndexerInputs =
            new BlockIndexer(BlockIndexer.BlockIndexerType.BLOCK_INDEXER_INPUTS);

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ChangeSetHeader()
        {
        } // End of ChangeSetHeader

        /// <summary>
        /// Populates from a given binary reader.
        /// </summary>
        /// <param name="binaryReader">Binary Reader.</param>
        /// <returns>True on success else false.</returns>
        public bool FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
                throw new ArgumentNullException("binaryReader");

            // The result is whatever the block indexer reports for the read.
            return _BlockIndexerInputs.FromStream(binaryReader);
        } // End of FromStream

        /// <summary>
        /// Populates to a given stream.
        /// </summary>
        /// <param name="f">Destination stream.</param>
        /// <param name="indent">Indent level.</param>
        /// <param name="name">Name of this object.</param>
        public void ToStream(Stream f, int indent, String name)
        {
            // Always throws, so callers must not use the text dump for this type.
            throw new ArgumentNullException("ChangeSetHeader.ToStream not implemented");
        } // End of ToStream

        /// <summary>Gets block indexer inputs.</summary>        
        public BlockIndexer BlockIndexerInputs
        {
            get { return _BlockIndexerInputs; }
        }

    } // End of class ChangeSetHeader        
} // End of namespace BelveTor.Model.MemoryCore
