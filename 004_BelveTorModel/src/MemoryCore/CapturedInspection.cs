using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Common;
using BelveTor.Model.Image;
using BelveTor.Model.Values;
using log4net;
using System.Reflection;


namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// One inspection result from the sensor: receives raw bytes, parses header and input/output
    /// indexers, then copies values and the image out of the buffer.
    /// </summary>
    public class CapturedInspection
    {
        public enum Result
        {
            OK = 0,
            VERSION_NOT_SUPPORTED = 1,
            WRONG_BYTES_OFFSET = 2,
            WRONG_BUFFER_LENGTH = 3,
            DATA_NOT_VALID = 4,
            MORE_BYTES_REQUEST = 5,
            WRONG_STATE = 6,
            UNKNOWN_ERROR = 7,
            LAST = 8
        };

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Members

        private readonly int                        _ID;

        private bool                                _Parsed;
        private readonly StandardExportHeader       _StandardExportHeader = new StandardExportHeader();
        private readonly CapturedInspectionHeader   _CompletedInspectionHeader = new CapturedInspectionHeader();
        private readonly BlockIndexer               _BlockIndexerInputs = new BlockIndexer(BlockIndexer.BlockIndexerType.BLOCK_INDEXER_INPUTS);
        private readonly BlockIndexer               _BlockIndexerOutputs = new BlockIndexer(BlockIndexer.BlockIndexerType.BLOCK_INDEXER_OUTPUTS);
        
        // Internals.

        private ReceiveBuffer                       _RXBuffer = new ReceiveBuffer(0);  	
        private ImageBuffer                         _ImageBuffer = new ImageBuffer();

        #endregion Members

		#region Constructor

        public CapturedInspection(int iD)
        {
            _ID = iD;
            _ImageBuffer = new ImageBuffer();
        }

        ~CapturedInspection()
        {
        }

		#endregion Constructor

        #region Receive Buffer, Parsing, External Streams

        /// <summary>
        /// Clears the data received in the buffer to start a new connection. 
        /// </summary>
        public void Reset()
        {
            _StandardExportHeader.Reset();
            // The buffer keeps its size and BytesExpected; only the received count and parsed
            // state are cleared.
            _RXBuffer.BytesReceived = 0;
            _Parsed = false;
            _ImageBuffer.Detach();
        }


        /// <summary>
        /// Parses the CapturedInspectionHeader only.
        /// </summary>
        public Result ParseInfoOnly()
        {
            // Parsing requires Prepare to have been called and every expected byte to have
            // arrived.
            if (_RXBuffer.BytesExpected <= 0) return Result.WRONG_STATE;
            if (_RXBuffer.BytesNeeded > 0) return Result.WRONG_STATE;

            _RXBuffer.Reader.BaseStream.Position = 0;

            // Sanity checkings are not implemented.
            _CompletedInspectionHeader.FromStream(_RXBuffer.Reader);

            return Result.OK;
        }


        /// <summary>
        /// Parse the CapturedInspection buffer received from the sensor.
        /// Reads the header and the input and output block indexers
        /// so that the consumer of this class can update its values.
        /// </summary>
        public Result Parse()
        {
            if (_RXBuffer.BytesExpected <= 0) return Result.WRONG_STATE;
            if (_RXBuffer.BytesNeeded > 0) return Result.WRONG_STATE;

            _RXBuffer.Reader.BaseStream.Position = 0;

            // Sanity checkings are not implemented.
            _CompletedInspectionHeader.FromStream(_RXBuffer.Reader);

            // Read inputs and outputs block indexers, and offsets to instances. Check for data sync with fw.
            _BlockIndexerInputs.FromStream(_RXBuffer.Reader);
            // The inputs indexer must end exactly where the header says the outputs begin;
            // otherwise the stream is out of sync.
            if (_RXBuffer.Reader.BaseStream.Position != _CompletedInspectionHeader.PayloadInfoOutputs.OffsetBytes) 
                return Result.WRONG_BYTES_OFFSET;

            _BlockIndexerOutputs.FromStream(_RXBuffer.Reader);
            // The outputs indexer must end exactly at the outputs offset plus their size.
            if (_RXBuffer.Reader.BaseStream.Position != _CompletedInspectionHeader.PayloadInfoOutputs.OffsetBytes + _CompletedInspectionHeader.PayloadInfoOutputs.SizeBytes) 
                return Result.WRONG_BYTES_OFFSET;

            // Set only when both indexers matched their offsets; update methods refuse to run
            // before this.
            _Parsed = true;

            return Result.OK;
        }

        #endregion Receive Buffer, Parsing, External Streams
                     
        #region Updating Streams from ReceiveBuffer

        public bool UpdateInputs(IEnumerable<DataValue> dataCollection, int toolIndex) 
        {
            return UpdateCollectionFromBlockIndexer(dataCollection, toolIndex, _BlockIndexerInputs);
        }

        public bool UpdateResults(IEnumerable<DataValue> dataCollection, int toolIndex)
        {
            return UpdateCollectionFromBlockIndexer(dataCollection, toolIndex, _BlockIndexerOutputs);
        }

        private bool UpdateCollectionFromBlockIndexer(IEnumerable<DataValue> dataCollection, int toolIndex, BlockIndexer blockIndexer)
        {
            if (_Parsed == false) return false;

            foreach (var dataValue in dataCollection) 
            {
                // toolIndex must be a valid group index; an out-of-range value throws rather than
                // returning false.
                InstanceGroup instanceGroup = blockIndexer.InstanceMap.InstanceGroups[toolIndex];
                if (UpdateValueFromMemoryBlock(dataValue, instanceGroup, blockIndexer) == false)
                {
                    // If specific instance group was not found, try looking up in the static group.
                    instanceGroup = blockIndexer.InstanceMap.InstanceGroups[0];
                    if (UpdateValueFromMemoryBlock(dataValue, instanceGroup, blockIndexer) == false)
                    {
                        // Not found is ok. In some cases data item was not created in the fw, so we just log it.
                        Log.DebugFormat("Could not update value: {0} {1}", dataValue.TextID, dataValue.ToString());
                    }
                }
            }

            return true;
        }

        public bool UpdateValueFromInputs(DataValue dataValue, int toolIndex)
        {
            return UpdateValueFromBlockIndexer(dataValue, toolIndex, _BlockIndexerInputs);
        }

        public bool UpdateValueFromOutputs(DataValue dataValue, int toolIndex)
        {
            return UpdateValueFromBlockIndexer(dataValue, toolIndex, _BlockIndexerOutputs);
        }
    

        private bool UpdateValueFromBlockIndexer(DataValue dataValue, int toolIndex, BlockIndexer blockIndexer)
        {
            InstanceGroup instanceGroup = blockIndexer.InstanceMap.InstanceGroups[toolIndex];
            return UpdateValueFromMemoryBlock(dataValue, instanceGroup, blockIndexer);
        }

        #endregion

        #region Internal Work

        // From data input or results, parse all live objects and find a match with dataValue's key.
        // If match, set dataValue with data found in ReceiveBuffer.
        private bool UpdateValueFromMemoryBlock(DataValue dataValue, InstanceGroup instanceGroup, BlockIndexer blockIndexer)
        {
            // iterate through all live objects and look for a match.
			for (int j = 0; j < instanceGroup.InstanceCount; j++)
            {
				// find all live instances and see if one of the objects matched the inputs.
                InstanceEntry ie = instanceGroup.InstanceEntries[j];
                if (dataValue.NumericID == ie.ObjectID)
                {
					// If theres a match ObjectID
					// remember current state
					bool wasResultOmitted = dataValue.IsResultOmitted;
					// set data valid
                    dataValue.IsMissing = false;
					// use transform flags from firmware to control standard and unique processing
					dataValue.IsInputInactive = ie.HasFlagInputInactive;
					dataValue.IsResultDisabled = ie.HasFlagResultDisabled;
					dataValue.IsResultOmitted = ie.HasFlagResultOmitted;
					dataValue.HasLimits = ie.HasFlagLimits;
					// set lifetime
					dataValue.InstanceLifeTimeID = instanceGroup.InstanceLifeTimeID;
					dataValue.IsTransformed = ie.HasFlagValueTransformed;
					dataValue.IsRWCCorrectedValue = ie.HasFlagRWCTransformed;

                    MemoryBlock mb = blockIndexer.GetMemoryBlock(ie.BlockUniqueID);
                    // Offsets come from the received data, so the payload is bounds-checked
                    // against received bytes before reading.
                    if (mb != null && IsPayloadInRange(mb.Offset + ie.PayloadInfoData.OffsetBytes, (long)ie.PayloadInfoData.SizeBytes))
                    {
                        _RXBuffer.Reader.BaseStream.Position = mb.Offset + ie.PayloadInfoData.OffsetBytes;
                        dataValue.CompleteServerPublish(_RXBuffer.Reader, (int)ie.PayloadInfoData.SizeBytes);
						// If the last change was Runtime control then set the force notification flag
						// so session will show play even though value did not change.
						if (dataValue.IsDataValid == true && wasResultOmitted == true)
						{
							dataValue.ForceNotificationActualValue();
						}
                        return true;
                    }
                    else dataValue.ForceNotificationEmptyValue();
                }
            }
            dataValue.IsMissing = true;
            return false;
        }

        // Checks that a payload lies within the bytes received so far.
        private bool IsPayloadInRange(long offset, long size)
        {
            // Long arithmetic keeps offset + size from overflowing. Example: offset 100, size 20
            // needs at least 120 bytes received.
            return offset >= 0 && size >= 0 && offset + size <= _RXBuffer.BytesReceived;
        }


        #endregion Internal Work

        #region Captured Image Buffers

        public bool UpdateCapturedImageBuffers(int imageObjectID)
        {
            if (_Parsed == false) return false;

            // Image buffer header & data located in output tool map.
            InstanceGroup instanceGroup = _BlockIndexerOutputs.InstanceMap.InstanceGroups[1];

            for (int j = 0; j < instanceGroup.InstanceCount; j++)
            {
                InstanceEntry ie = instanceGroup.InstanceEntries[j];

                // The consumer provides us with objectID of image buffer data.
                if (imageObjectID == ie.ObjectID)
                {
                    MemoryBlock mb = _BlockIndexerOutputs.GetMemoryBlock(ie.BlockUniqueID);
                    if (mb != null)
                    {
                        long offset = mb.Offset + ie.PayloadInfoData.OffsetBytes;
                        long size = (long)ie.PayloadInfoData.SizeBytes;
                        if (!IsPayloadInRange(offset, size))
                            return false;

                        // The cast is exact because the range check bounded the offset by
                        // BytesReceived, an int.
                        int src = (int)offset;

                        _ImageBuffer.Detach();
                        // The image attaches to the receive buffer's array; a later Prepare that
                        // grows the buffer leaves it on the old array.
                        _ImageBuffer.Attach(_RXBuffer.Reader, src, Convert.ToInt32(size), _RXBuffer.Buffer);

                        return true;
                    }
                }
            }

            return false;
        }

        #endregion Captured Image Buffers

        #region Public Members

		public ReceiveBuffer RXBuffer   { get { return _RXBuffer; } }

        // Readonly basic parameters.

        public UInt32 FrameNumber { get { return _CompletedInspectionHeader.FrameNumber; } }
        public UInt16 PassFailStatus { get { return _CompletedInspectionHeader.PassFailStatus; } }
        public UInt16 TeachStatus { get { return _CompletedInspectionHeader.TeachStatus; } }
        public UInt16 SlotNumber { get { return _CompletedInspectionHeader.SlotNumber; } }
        public String InspectionName { get { return _CompletedInspectionHeader.InspectionName; } }
        public UInt32 CRC { get { return _CompletedInspectionHeader.CRC; } }

        public TransformSettings CalibrationSettings
        {
            get
            {
                return _CompletedInspectionHeader.CalibrationSettings;
            }
        }

        /// <summary>
        /// Used to manage master inspection index
        /// </summary>
        public UInt32 LayoutIndex
        {
            get
            {
                return _CompletedInspectionHeader.LayoutIndex;
            }
        }

        /// <summary>
        /// Used to manage live section index
        /// </summary>
        public UInt32 ChangeSetIndex
        {
            get
            {
                return _CompletedInspectionHeader.ChangeSetIndex;
            }
        }

        public StandardExportHeader StandardExportHeader { get { return _StandardExportHeader; } }

        /// <summary>
        /// You should call Parse at least once beore calling this method
        /// </summary>
        public ImageBuffer CapturedImageBuffer { get { return _ImageBuffer; } }

        public int ID { get { return _ID; } }


        public static String ResultString(Result id)
        {
            switch (id)
            {
                case Result.OK: return "OK";
                case Result.VERSION_NOT_SUPPORTED: return "Version not supported";
                case Result.WRONG_BYTES_OFFSET: return "Wrong bytes offset";
                case Result.WRONG_BUFFER_LENGTH: return "Wrong buffer length";
                case Result.DATA_NOT_VALID: return "Data not valid";
                case Result.MORE_BYTES_REQUEST: return "More bytes request";
                case Result.WRONG_STATE: return "Wrong state";
                case Result.UNKNOWN_ERROR: return "Unknown error";
                // Covers LAST and any out-of-range value.
                default: return "Unknown error";
            }
        }


        public void PrintToFile(Sensor sensor)
        {
            return;
        }


		public BlockIndexer InputIndexer { get { return _BlockIndexerInputs; } }

		public BlockIndexer OutputIndexer { get { return _BlockIndexerOutputs; } }

        #endregion Public Members
    }
}
