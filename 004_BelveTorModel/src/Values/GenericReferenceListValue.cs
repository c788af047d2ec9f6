using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Reflection;
using log4net;


using BelveTor.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;
using BelveTor.Model.MotorControl;
using System.IO;

namespace BelveTor.Model.Values
{
     /// <summary>
    /// Model class for GenericReferenceListValue
    /// </summary>
    public class GenericReferenceListValue : DataValue
    {
        /// <summary>
        /// Private logger for debugging purposes
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The value zero marks an entry with no known block type; only 10 and 11 are decoded by
        /// this class.
        /// </summary>
        public const uint GENERIC_REFERENCE_TYPE_UNDEFINED = 0;
        public const uint GENERIC_REFERENCE_TYPE_VCI_INPUT_BLOCK = 10;
        public const uint GENERIC_REFERENCE_TYPE_VCI_OUTPUT_BLOCK = 11;
       // New Block id's can go here...
       // unsigned blockIds go in decending order from here
       // signed blockIds go in accending order from here
        public const uint GENERIC_REFERENCE_TYPE_RESERVED = 999;
        
        /// <summary>
        /// Private backing store for the GenericReferenceList Dictionary Object
        /// </summary>
        private readonly GenericReferenceListObject _Object = null;

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private const int MAX_ENUM_RULES = 40;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isLocked">Specifies hardware write protected</param>
        /// <param name="genericReferenceListObject">A valid InfoType value</param>
        /// <param name="instanceIndex">A valid Instance ID</param>
        /// <param name="instanceLifeTimeID">A valid Instance Lifetime ID</param>
        /// <param name="transformSettings">A transformation if one is needed</param>
        public GenericReferenceListValue(bool isLocked, GenericReferenceListObject genericReferenceListObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, genericReferenceListObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            // The base constructor has already run with this object, so the null check only guards
            // the local reference kept for this class.
            if (genericReferenceListObject == null)
                throw new ArgumentNullException("genericReferenceListObject");
            _Object = genericReferenceListObject;
        }

        private List<GenericReferenceListItem> _ActualValue = new List<GenericReferenceListItem>();
        /// <summary>
        /// The Actual DataflashValue Value
        /// </summary>
        public List<GenericReferenceListItem> ActualValue
        {
            get
            {
                // return the channel value
                return _ActualValue;
            }
            set
            {
                // modify the data if necessary
                if (!Equals(_ActualValue, value))
                {
                    // The list instance is kept and refilled instead of replaced, so bindings that
                    // hold the old reference see the new items.
                    _ActualValue.Clear();
                    // If value is this same list, Equals returns true above and the Clear is
                    // skipped, so the content is never wiped by self-assignment.
                    _ActualValue.AddRange(value);
                    FirePropertyChanged("ActualValue");
                }
            }
        }

        private List<GenericReferenceListItem> _PendingValue = new List<GenericReferenceListItem>();
        /// <summary>
        /// The current Pending value... assigning to Pending will send the value to the drive
        /// </summary>
        public List<GenericReferenceListItem> PendingValue
        {
            get
            {
                // return the local value                
                return _PendingValue;
            }
            set
            {
                // modify the data if necessary
            if (!Equals(_PendingValue, value))
                {
                    _PendingValue.Clear();
                    _PendingValue.AddRange(value);
                    FirePropertyChanged("PendingValue");
                }
            }
        }

        /// <summary>
        /// Synchronizes the value to send to the drive with what the drive currently has
        /// </summary>        
        protected override void OnSynchPendingToActual()
        {
            // Copies items into the pending list; both lists keep sharing the same item objects,
            // not copies of them.
            PendingValue = ActualValue;
        }

        /// <summary>
        /// After a write to the drive this updates what we have in memory to the same as what we have in the drive
        /// </summary>
        protected override void OnSynchActualToPending()
        {
            ActualValue = PendingValue;
        }

        /// <summary>
        /// Comparing Lists is simple except that the compare might be ignored if the changes are too subtle
        /// </summary>
        /// <param name="one"></param>
        /// <param name="another"></param>
        /// <returns></returns>
        public bool Equals(List<GenericReferenceListItem> one, List<GenericReferenceListItem> another)
        {
            // return qucikly if quantities are different
            if (one.Count != another.Count)
                return false;
            // run through the lists and return if differences are found
            for (int i = 0; i < one.Count; i++)
            {
                // Order matters: the same items in a different order count as a change.
                if (!one[i].Equals(another[i]))
                    return false;
            }
            return true;
        }

        #region Limits
        /// <summary>
        /// Processing rules for the List
        /// </summary>
        public struct Rules
        {
            /// <summary>
            /// constructor: if useDefaults = true, then format for version 0 limits
            /// is used
            /// </summary>
            public Rules(bool useDefaults)
            {
                if (useDefaults)
                {
                    // Default limits: 16 is the byte size of this structure (two UInt16 plus three
                    // uint), version 1, from 0 to 200 entries of up to 128 bytes each.
                    Size = 16;
                    Version = 1;
                    MinListCount = 0;                       // Minimum list count
                    MaxListCount = 200;                     // Maximum list count
                    MaxEntrySize = 128;                     // Maximum entry size
                }
                else
                {
                    // All-zero rules give a maximum list count of zero, so they must be replaced
                    // before they are used as limits.
                    Size = 0;
                    Version = 0;
                    MinListCount = 0;
                    MaxListCount = 0;
                    MaxEntrySize = 0;
                }
            }

            /// <summary>
            /// constructor: set all with given values
            /// </summary>
            public Rules(UInt16 size, UInt16 version, uint minListCount, uint maxListCount, uint maxEntrySize)
            {
                Size = size;
                Version = version;
                MinListCount = minListCount;                       // Minimum list count
                MaxListCount = maxListCount;                       // Maximum list count
                MaxEntrySize = maxEntrySize;                      // Maximum entry size
            }

            /// <summary>
            /// constructor: set all with given values
            /// </summary>
            public Rules(Rules rules)
            {
                Size = rules.Size;
                Version = rules.Version;
                MinListCount = rules.MinListCount;                       // Minimum list count
                MaxListCount = rules.MaxListCount;                       // Maximum list count
                MaxEntrySize = rules.MaxEntrySize;                      // Maximum entry size
            }
            public UInt16 Size;                                         // Size of Limits structure. 
                                                                        // Use default limits for version 0 units. Default values are,
                                                                        // {0}, {200}, {128}
            public UInt16 Version;                                      // Version of this structure. 

            public uint MinListCount;                       // Minimum list count
            public uint MaxListCount;                       // Maximum list count
            public uint MaxEntrySize;                      // Maximum entry size
        }

        /// <summary>
        /// The limits structure
        /// </summary>
        private Rules _Limits = new Rules(true);

        /// <summary>
        /// The Limits property returns the limits structure that pertains to what we know about the instance.
        /// </summary>
        public Rules Limits
        {
            get { return _Limits; }
            // The fields are copied one by one into the existing structure and the change event
            // fires even when nothing differs.
            private set
            {
                // just fire a system wide update regardless of existing value by updating parameters
                _Limits.Size = value.Size;
                _Limits.Version = value.Version;
                _Limits.MinListCount = value.MinListCount;
                _Limits.MaxListCount = value.MaxListCount;
                _Limits.MaxEntrySize = value.MaxEntrySize;
                FirePropertyChanged("Limits");
            }
        }
        #endregion  // Limits

        /// <summary>
        /// When a response is detected, the value needs to be picked out of the stream as an ASCII string or a binary value.
        /// </summary>
        /// <param name="streamReader">Stream that is the response</param>
        /// <param name="streamLengthBytes">Number of bytes available</param>
        /// <param name="isBinary">determine if string or binary data</param>
        /// <returns>true if the value has been fetched and stored, false if there was some problem</returns>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            List<GenericReferenceListItem> lAtoms = new List<GenericReferenceListItem>();

            if (isBinary)
            {
                UInt16 version = streamReader.ReadUInt16();
                UInt16 reserved = streamReader.ReadUInt16();


                // The count is signed on the wire, so a negative value has to be rejected before
                // it is used as a loop bound.
                Int32 referenceListLength = streamReader.ReadInt32();
                // every entry holds at least its block id
                if (referenceListLength < 0 || (long)referenceListLength * sizeof(uint) > (long)streamLengthBytes - (2 * sizeof(UInt16) + sizeof(Int32)))
                {
                    String error = String.Format("GenericReferenceList length {0} exceeds the available data", referenceListLength);
                    Log.Error(error);
                    throw new Exception(error);
                }
                for (int an = 0; an < referenceListLength; an++)
                {      
                    uint lBlockId = streamReader.ReadUInt32();
                    // Only the two VCI block types are decoded. Any other id is logged and the
                    // reply is rejected, since the size of its body is not known.
                    if (lBlockId == GENERIC_REFERENCE_TYPE_VCI_OUTPUT_BLOCK || lBlockId == GENERIC_REFERENCE_TYPE_VCI_INPUT_BLOCK)
                    {
                        GenericReferenceListItem operand = new GenericReferenceListVciNode(lBlockId);
                        operand.Decode( streamReader,  streamLengthBytes,  isBinary);
                        lAtoms.Add(operand);
                    }
                    else // wrong data coming in, log it and stop
                    {
                        String error = String.Format("GenericReferenceListType {0} not supported", lBlockId);
                        Log.Error(error);
                        return false;
                    }
                }
                // The list is published before the limits are read, so a failure while reading the
                // limits still leaves the new list in place.
                ActualValue = lAtoms;

                // The limits block comes after the last entry, so it can only be read once every
                // entry has been consumed.
                if (HasLimits)
                {
                    Rules lRules = new Rules(true);
                    // Size and version are read as signed values and cast, so 0xFFFF on the wire
                    // arrives as 65535.
                    lRules.Size = (System.UInt16)streamReader.ReadInt16();
                    lRules.Version = (UInt16)streamReader.ReadInt16();
                    lRules.MinListCount = streamReader.ReadUInt32();                       // Minimum list count
                    lRules.MaxListCount = streamReader.ReadUInt32();                       // Maximum list count
                    lRules.MaxEntrySize = streamReader.ReadUInt32();                      // Maximum entry size
                    Limits = lRules;


                }
            }
            else     // ASCII
            {
                // ASCII is NG
                String error = String.Format("No ASCII channel support for GenericReferenceListValue");
                Log.Error(error);
                throw new Exception(error);
            }
            return true;
        }

        /// <summary>
        /// Writes the pending list to the stream as characters.
        /// </summary>
        /// <param name="streamWriter">the writer to send the value to</param>
        /// <returns>returns true if there is something available to send, false if not</returns>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {

            StringBuilder lMessageItemSeries = new StringBuilder();
            // The text starts with the entry count in parentheses, for example "(2)", followed by
            // each item's encoded text with no separator.
            lMessageItemSeries.Append(String.Format("({0})", _PendingValue.Count));
            foreach (var operand in _PendingValue)
            {
                lMessageItemSeries.Append(operand.Encode());
            }

            string lMessageNodeSeriesReply = lMessageItemSeries.ToString();

            Log.DebugFormat("ValueToStream:{0}", lMessageNodeSeriesReply);
            foreach (char c in lMessageNodeSeriesReply)
            {
                // BinaryWriter.Write(char) writes each character in the writer's encoding (UTF-8
                // by default), not as a fixed two-byte value.
                streamWriter.Write(c);
            }
            return true;
        }

        /// <summary>
        /// Documents if duplicate items were found
        /// </summary>
        private bool _Duplicated;

        /// <summary>
        /// Indicates if a duplicate node was found in the operand list
        /// </summary>
        public bool Duplicated
        {
            get { return _Duplicated; }
            set
            {
                if (value != _Duplicated)
                {
                    _Duplicated = value;
                    FirePropertyChanged("Duplicated");
                }
            }
        }


        /// <summary>
        /// Formatted operands for quick review
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            StringBuilder lSB = new StringBuilder();

            // run through the items and add them to our diagnostic string
            lSB.AppendFormat("Operand Count: {0}\r\n",_ActualValue.Count);
            for (int i = 0; i < _ActualValue.Count; i++)
            {
                lSB.AppendFormat("{0} {1}\r\n", i, _ActualValue[i].ToString());
                // Stops after index 10, so up to eleven entries are printed before the "more
                // entries" line. With 15 entries it prints 0 to 10 and then "... and 4 more
                // entries".
                if (i > 9)
                {
                    lSB.AppendFormat("... and {0} more entries", _ActualValue.Count - i - 1);
                    break;
                }
            }

            return lSB.ToString();

        }

        /// <summary>
        /// Data available to the ListBox
        /// </summary>
        /// <returns></returns>
        public String FriendlyString()
        {

            return this.ToString();
        }



    }

    /// <summary>
    /// Model class for GenericReferenceValue
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("tool:{ToolId} node:{OperandNumericId} idx:{OptionalIndex} mbr:{OptionalMember} {OptionalRegex}")]
    public class GenericReferenceValue : DataValue
    {
        /// <summary>
        /// Private logger for debugging purposes
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public const uint GENERIC_REFERENCE_TYPE_UNDEFINED = 0;
        public const uint GENERIC_REFERENCE_TYPE_VCI_INPUT_BLOCK = 10;
        public const uint GENERIC_REFERENCE_TYPE_VCI_OUTPUT_BLOCK = 11;
        // New Block id's can go here...
        // unsigned blockIds go in decending order from here
        // signed blockIds go in accending order from here
        public const uint GENERIC_REFERENCE_TYPE_RESERVED = 999;

        /// <summary>
        /// Private backing store for the GenericReference Dictionary Object
        /// </summary>
        private readonly GenericReferenceObject _Object = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isLocked">Specifies hardware write protected</param>
        /// <param name="genericReferenceObject">A valid InfoType value</param>
        /// <param name="instanceIndex">A valid Instance ID</param>
        /// <param name="instanceLifeTimeID">A valid Instance Lifetime ID</param>
        /// <param name="transformSettings">A transformation if one is needed</param>
        public GenericReferenceValue(bool isLocked, GenericReferenceObject genericReferenceObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, genericReferenceObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (genericReferenceObject == null)
                throw new ArgumentNullException("genericReferenceObject");
            _Object = genericReferenceObject;
        }

        /// <summary>
        /// Node with block id 0 stands for "no reference" until a reply is decoded.
        /// </summary>
        private GenericReferenceListVciNode _ActualValue = new GenericReferenceListVciNode(0);
        /// <summary>
        /// The Actual GenericReferenceValue Value
        /// </summary>
        public GenericReferenceListVciNode ActualValue
        {
            get
            {
                // return the channel value
                return _ActualValue;
            }
            set
            {
                // modify the data if necessary
                if (!Equals(_ActualValue, value))
                {
                    // The node is stored by reference, not copied, so Actual and Pending can end
                    // up as the same object after a sync.
                    _ActualValue = value;
                    FirePropertyChanged("ActualValue");
                }
            }
        }

        private GenericReferenceListVciNode _PendingValue = new GenericReferenceListVciNode(0);
        /// <summary>
        /// The current Pending value... assigning to Pending will send the value to the drive
        /// </summary>
        public GenericReferenceListVciNode PendingValue
        {
            get
            {
                // return the local value                
                return _PendingValue;
            }
            set
            {
                // modify the data if necessary
                if (!Equals(_PendingValue, value))
                {
                    _PendingValue = value;
                    FirePropertyChanged("PendingValue");
                }
            }
        }

        /// <summary>
        /// Synchronizes the value to send to the drive with what the drive currently has
        /// </summary>        
        protected override void OnSynchPendingToActual()
        {
            PendingValue = ActualValue;
        }

        /// <summary>
        /// After a write to the drive this updates what we have in memory to the same as what we have in the drive
        /// </summary>
        protected override void OnSynchActualToPending()
        {
            ActualValue = PendingValue;
        }

        /// <summary>
        /// Comparing GenericReferenceListVciNodes
        /// </summary>
        /// <param name="one"></param>
        /// <param name="another"></param>
        /// <returns></returns>
        public bool Equals(GenericReferenceListVciNode one, GenericReferenceListVciNode another)
        {
            // return quickly if the nodes differ
            if (!one.Equals(another))
                return false;
            return true;
        }
       
        /// <summary>
        /// When a response is detected, the value needs to be picked out of the stream as an ASCII string or a binary value.
        /// </summary>
        /// <param name="streamReader">Stream that is the response</param>
        /// <param name="streamLengthBytes">Number of bytes available</param>
        /// <param name="isBinary">determine if string or binary data</param>
        /// <returns>true if the value has been fetched and stored, false if there was some problem</returns>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                UInt16 version = streamReader.ReadUInt16();
                UInt16 reserved = streamReader.ReadUInt16();

                // A single reference has no count; the header is followed directly by one block
                // id.
                uint lBlockId = streamReader.ReadUInt32();
                if (lBlockId == GENERIC_REFERENCE_TYPE_VCI_OUTPUT_BLOCK || lBlockId == GENERIC_REFERENCE_TYPE_VCI_INPUT_BLOCK)
                {
                    GenericReferenceListVciNode operand = new GenericReferenceListVciNode(lBlockId);
                    operand.Decode(streamReader, streamLengthBytes, isBinary);
                    // An unsupported block id leaves the previous value in place and still returns
                    // true.
                    ActualValue = operand;
                }
                else // wrong data coming in, just return so that we minimize the chances of crash
                {
                    String error = String.Format("GenericReferenceListType {0} not supported", lBlockId);
                    Log.Error(error);
                }
            }
            else     // ASCII
            {
                // ASCII is NG
                String error = String.Format("No ASCII channel support for GenericReferenceValue");
                Log.Error(error);
                throw new Exception(error);
            }
            return true;
        }

        /// <summary>
        /// Writes the pending value to the stream as characters.
        /// </summary>
        /// <param name="streamWriter">the writer to send the value to</param>
        /// <returns>returns true if there is something available to send, false if not</returns>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {

            StringBuilder lMessageItemSeries = new StringBuilder();
            // Unlike the list form, no count prefix is written.
            lMessageItemSeries.Append(_PendingValue.Encode());
           

            string lMessageNodeSeriesReply = lMessageItemSeries.ToString();

            Log.DebugFormat("ValueToStream:{0}", lMessageNodeSeriesReply);
            foreach (char c in lMessageNodeSeriesReply)
            {
                streamWriter.Write(c);
            }
            return true;
        }

        /// <summary>
        /// Documents if duplicate items were found
        /// </summary>
        private bool _Duplicated;

        /// <summary>
        /// Indicates if a duplicate node was found in the operand list
        /// </summary>
        public bool Duplicated
        {
            get { return _Duplicated; }
            set
            {
                if (value != _Duplicated)
                {
                    _Duplicated = value;
                    FirePropertyChanged("Duplicated");
                }
            }
        }


        /// <summary>
        /// Formatted operands for quick review
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            StringBuilder lSB = new StringBuilder();

            lSB.AppendFormat("{0} \r\n", _ActualValue.ToString());

            return lSB.ToString();

        }

        /// <summary>
        /// Data available to the ListBox
        /// </summary>
        /// <returns></returns>
        public String FriendlyString()
        {

            return this.ToString();
        }

    }
}
