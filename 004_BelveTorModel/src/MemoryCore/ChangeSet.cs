using System;
using System.IO;
using System.Reflection;
using log4net;
using BelveTor.Model.Values;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// Holds one received change-set payload. Callers call StartReceive, write the payload into
    /// RXBuffer while advancing ReceivedBytes, then call Parse before any Update call.
    /// </summary>
    public class ChangeSet
    {
        #region Enumerations
        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Within this class only OK and WRONG_STATE are returned, both by Parse.
        /// </summary>
        public enum Result
        {
            OK,
            VERSION_NOT_SUPPORTED,
            WRONG_BYTES_OFFSET,
            WRONG_BUFFER_LENGTH,
            DATA_NOT_VALID,
            MORE_BYTES_REQUEST,
            WRONG_STATE,
            UNKNOWN_ERROR,
            LAST
        };

        #endregion

        #region Constructor
        #endregion
        #region Public Properties
        /// <summary>
        /// Stays null until the first StartReceive, which always allocates because the maximum
        /// starts at 0.
        /// </summary>
        public byte[] RXBuffer
        {
            get
            {
                if (_RXBuffer == null)
                {
                    throw new Exception("CapturedInspection - Buffer used before allocation");
                }
                return _RXBuffer;
            }
        }

        public uint ReceivedBytes
        {
            get { return _ReceivedBytes; }
            set
            {
                // The bound is the buffer capacity, not ExpectedBytes. The buffer only grows, so
                // it can be larger than the current payload.
                if (value > _RXBufferMaximumBytes)
                {
                    throw new Exception("CapturedInspection Buffer Overflow");
                }
                _ReceivedBytes = value;
            }
        }

        public uint ExpectedBytes
        {
            get { return _StandardExportHeader.PayloadInfo.SizeBytes; }
        }

        // returns the number of bytes in the current inspection that have not yet arrived
        public uint BytesNeeded
        {
            // Parse treats zero as a complete payload. For example, expecting 1000 bytes with 600
            // received gives 400.
            get { return ExpectedBytes - _ReceivedBytes; }
        }

        public StandardExportHeader StandardExportHeader
        {
            get { return _StandardExportHeader; }
        }

        public ChangeSetSynchHeader SynchHeader
        {
            get { return _ChangeSetSynchHeader; }
        }
        
        public int ID
        {
            get { return _ID; }
        }

        public BlockIndexer GetBlockIndexer
        {
            get { return _BlockIndexerInputs; }
        }
        #endregion
        #region Public Functions
        /// <summary>
        /// Keeps the buffer, the synch header and the block indexer contents. Clearing _Parsed
        /// makes the update methods refuse to run until the next Parse.
        /// </summary>
        public void Reset()
        {
            _StandardExportHeader.Reset();
            _ReceivedBytes = 0;
            _Parsed = false;
        }

        /// <summary>
        /// The header is copied into this object's own header, so later changes to the caller's
        /// header do not affect it.
        /// </summary>
        public void StartReceive(StandardExportHeader standardExportHeader)
        {
            if (standardExportHeader == null)
            {
                throw new ArgumentNullException("exportHeader");
            }
            if (standardExportHeader.PayloadInfo.SizeBytes <= 0)
            {
                throw new Exception("StartRecieve called with invalid payload size");
            }
            _StandardExportHeader.CopyFrom(standardExportHeader);

            // The buffer only grows. A 4096-byte payload followed by a 1000-byte one reuses the
            // 4096-byte buffer, and a later 8192-byte payload replaces it. The stream and reader
            // are rebuilt with the buffer because the MemoryStream wraps that exact array.
            if (_StandardExportHeader.PayloadInfo.SizeBytes > _RXBufferMaximumBytes)
            {
                _RXBufferMaximumBytes = _StandardExportHeader.PayloadInfo.SizeBytes;
                _RXBuffer = new byte[_RXBufferMaximumBytes];
                _MemoryStream = new MemoryStream(_RXBuffer, 0, Convert.ToInt32(_RXBufferMaximumBytes));
                _BinaryReader = new BinaryReader(_MemoryStream);
            }

            _ReceivedBytes = 0;
            _Parsed = false;
        }

        // now handle BinaryReader structure, moved from original ProcessRXData function in NetworkConnection
        public Result Parse()
        {
            // A payload must be fully received before parsing.
            if (ExpectedBytes <= 0 || BytesNeeded > 0)
            {
                return Result.WRONG_STATE;
            }

            // Rewinds because earlier value reads or a previous parse can leave the shared reader
            // anywhere. The synch header starts at offset 0.
            _BinaryReader.BaseStream.Position = 0;

            _ChangeSetSynchHeader.FromStream(_BinaryReader);
            // The block indexer is read straight after the synch header, so these two calls must
            // stay in this order.
            _BlockIndexerInputs.FromStream(_BinaryReader);

            _Parsed = true;

            return Result.OK;
        }

        public bool UpdateDataValues(System.Collections.Generic.IEnumerable<DataValue> dataCollection, int toolIndex)
        {
            return UpdateCollectionFromBlockIndexer(dataCollection, toolIndex, _BlockIndexerInputs);
        }

        public void UpdateSparseData(System.Collections.Generic.IEnumerable<DataValue> dataCollection, int toolIndex)
        {
            UpdateCollectionFromSparseBlockIndexer(dataCollection, toolIndex, _BlockIndexerInputs);
        }
        #endregion
        #region Private Functions

        /// <summary>
        /// Returns false only when not parsed. Values that are not found are logged and flagged
        /// missing but do not change the result.
        /// </summary>
        private bool UpdateCollectionFromBlockIndexer(System.Collections.Generic.IEnumerable<DataValue> dataCollection, int toolIndex, BlockIndexer blockIndexer)
        {
            if (!_Parsed)
            {
                return false;
            }

            foreach (DataValue dataValue in dataCollection)
            {
                // first check the toolIndex instance group
                // if not found, check the global instance group (0)
                
                //start off by updating the contents based on the current toolindex
                InstanceGroup instanceGroup = blockIndexer.InstanceMap.InstanceGroups[toolIndex];
               
                if (UpdateValueFromMemoryBlock(dataValue, instanceGroup, blockIndexer, false) == false)
                {
                    // did not find value in the tool specific instance group.  search global group
                    instanceGroup = blockIndexer.InstanceMap.InstanceGroups[0];

                    if (UpdateValueFromMemoryBlock(dataValue, instanceGroup, blockIndexer, false) == false)
                    {
                        // The second lookup has already set IsMissing on this value.
                        Log.ErrorFormat("Could not update value: {0} {1} {2}", dataValue.NumericID, dataValue.TextID, dataValue.ToString());
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the non-sparse path, an unparsed indexer throws here. Only the tool's group is
        /// searched, with no fallback to group 0, and IsMissing is never set.
        /// </summary>
        private void UpdateCollectionFromSparseBlockIndexer(System.Collections.Generic.IEnumerable<DataValue> dataCollection, int toolIndex, BlockIndexer blockIndexer)
        {
            InstanceGroup currentInspectionInstanceGroup = null;

            if (!_Parsed)
            {
                throw new Exception("Attempt to update inputs from unparsed indexer");
            }
            // Convert.ToUInt16 throws OverflowException for a negative toolIndex or one above
            // 65535.
            currentInspectionInstanceGroup = blockIndexer.InstanceMap.LookupInstanceGroup(Convert.ToUInt16(toolIndex));

            foreach (DataValue dataValue in dataCollection)
            {
                // Limits and units are refreshed for every value, even when no instance group is
                // found.
                dataValue.OnUpdateLimits();
                dataValue.OnUpdateUnitsTextKey();
            }

            if (currentInspectionInstanceGroup != null)
            {
                foreach (DataValue dataValue in dataCollection)
                {
                    UpdateValueFromMemoryBlock(dataValue, currentInspectionInstanceGroup, blockIndexer, true);
                }
            }
        }

        public bool UpdateValueFromInputs(DataValue dataValue, int toolIndex)
        {
            return UpdateValueFromBlockIndexer(dataValue, toolIndex, _BlockIndexerInputs);
        }

        /// <summary>
        /// Searches only the tool's group, with no fallback to group 0.
        /// </summary>
        private bool UpdateValueFromBlockIndexer(DataValue dataValue, int toolIndex, BlockIndexer blockIndexer)
        {
            // first check the toolIndex instance group
            InstanceGroup instanceGroup = blockIndexer.InstanceMap.InstanceGroups[toolIndex];
            return UpdateValueFromMemoryBlock(dataValue, instanceGroup, blockIndexer, false);
        }

        // returns true if update was successful
        private bool UpdateValueFromMemoryBlock(DataValue dataValue, InstanceGroup instanceGroup, BlockIndexer blockIndexer, bool sparseUpdate)
        {
            // compare instance map to datavalue's instance ID from the value
            // if match, get the offset, and size and update value...
            // if no match, flag the value as not found

            for (int instanceGroupIndex = 0; instanceGroupIndex < instanceGroup.InstanceCount; instanceGroupIndex++)
            {
                InstanceEntry instanceEntry = instanceGroup.InstanceEntries[instanceGroupIndex];
                bool isMulti = dataValue.IsRequestPending; // save this state to restore it after we've assigned new values

                // A match is applied only if the value is not request-pending, is one of the teach
                // multitable IDs, or is one of the four level IDs. Any other pending match is
                // passed over, so the value ends up missing unless this is a sparse update.
                if (dataValue.NumericID == instanceEntry.ObjectID)
                {
                    // if we are uploading a multitable, we need to preserve the IsRequestPending flag until we are done assigning multitable cells                
                    if (dataValue.NumericID == (int)ObjectIDs.MEASURED_MT_INPUT_TEACH_0_1_XW ||
                        dataValue.NumericID == (int)ObjectIDs.MEASURED_MT_INPUT_TEACH_0_1_YW ||
                        dataValue.NumericID == (int)ObjectIDs.MEASURED_MT_INPUT_TEACH_0_1_XM ||
                        dataValue.NumericID == (int)ObjectIDs.MEASURED_MT_INPUT_TEACH_0_1_YM ||
                        dataValue.NumericID == (int)ObjectIDs.MEASURED_MT_INPUT_TEACH_0_1_ZW)
                    {
                        isMulti = false;
                    }

                    // Special case... Shape Maker Analog Inputs...
                    // Not the best way of doing this but we need to restore isModifiable from the cached value...
                    if (!isMulti
                        || dataValue.NumericID == (int)ObjectIDs.BOUNDARY_LEVEL_ASSIGNED
                        || dataValue.NumericID == (int)ObjectIDs.FILL_DIFFERENCE_LEVEL_ASSIGNED
                        || dataValue.NumericID == (int)ObjectIDs.FILL_LEVEL_ASSIGNED
                        || dataValue.NumericID == (int)ObjectIDs.BOUNDARY_DIFFERENCE_LEVEL_ASSIGNED)
                    {
                        dataValue.IsMissing = false; // set to false because we know that the instance entry was present in the image
                        dataValue.IsInputInactive = instanceEntry.HasFlagInputInactive;
                        dataValue.IsResultDisabled = instanceEntry.HasFlagResultDisabled;
                        dataValue.IsResultOmitted = instanceEntry.HasFlagResultOmitted;
                        dataValue.HasLimits = instanceEntry.HasFlagLimits;
                        dataValue.IsRWCCorrectedValue = instanceEntry.HasFlagRWCTransformed;
                        dataValue.InstanceLifeTimeID = instanceGroup.InstanceLifeTimeID;

                        // The buffer is not read, so the value keeps its previous content while
                        // still counting as found.
                        if ((dataValue.IsResultDisabled == true) || (dataValue.IsResultOmitted == true))
                        {
                            // irrespective of the value of the instance, 
                            // if we get an instance with a disabled value bit set, we return true (and do not parse the remaining data)
                            // to avoid the error messages and state changes later.
                            return true;
                        }
                        else
                        {
                            MemoryBlock memoryBlock = blockIndexer.GetMemoryBlock(instanceEntry.BlockUniqueID);
                            // If the block is unknown, the loop goes on to later entries with the
                            // same ID.
                            if (memoryBlock != null)
                            {
                                // Both offsets are relative to the start of RXBuffer. A block at
                                // 512 with an entry offset of 16 puts the reader at 528.
                                _BinaryReader.BaseStream.Position = memoryBlock.Offset + instanceEntry.PayloadInfoData.OffsetBytes;
                                dataValue.CompleteServerPublish(_BinaryReader, (int)instanceEntry.PayloadInfoData.SizeBytes);
                                return true;
                            }
                        }
                    }
                }
            }
            // Sparse updates leave IsMissing as it was.
            if (sparseUpdate == false)
            {
                dataValue.IsMissing = true;
            }

            return false;
        }
        #endregion
        #region Local Member Variables
        private readonly StandardExportHeader _StandardExportHeader = new StandardExportHeader();
        private readonly ChangeSetSynchHeader _ChangeSetSynchHeader = new ChangeSetSynchHeader();
        private readonly ChangeSetHeader _ChangeSetHeader = new ChangeSetHeader();

        // Another input change set. Used for optimized memory use - uses fewer blockIndexer objects - one per workstation.
        private readonly BlockIndexer _BlockIndexerInputs = new BlockIndexer(BlockIndexer.BlockIndexerType.BLOCK_INDEXER_INPUTS);

        private readonly int _ID;
        private byte[] _RXBuffer;
        /// <summary>
        /// Starts at 0, so the first StartReceive with any positive size allocates.
        /// </summary>
        private uint _RXBufferMaximumBytes;
        private uint _ReceivedBytes;
        private MemoryStream _MemoryStream;
        private BinaryReader _BinaryReader;

        private bool _Parsed;
        #endregion
    }
}
