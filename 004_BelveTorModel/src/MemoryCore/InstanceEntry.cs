/*
 * Describes one fixed-size binary entry that ties an object in a sensor's dictionary to a slice of
 * a memory block, along with a 16-bit flag word. FromStream fills the fields from a reader.
 * ToStream uses the sensor dictionary to build a value for the object, finds the owning memory
 * block through the block indexer, seeks the shared reader to the entry's data, reads it and
 * writes a tag-style text record. Each Has… property tests a bit of the flag word read from the
 * stream.
 */
using System;
using System.IO;

using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using BelveTor.Model.Common;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace BelveTor.Model.MemoryCore
{
    public  class InstanceEntry
    {
        /// <summary>
        /// Bit masks for the flag word; bit n has value 1 &lt;&lt; n. For example, flags 0x1010 set
        /// bit 4 (value transformed) and bit 12 (link), so HasFlagValueTransformed and HasFlagLink
        /// both return true.
        /// </summary>
        public static readonly UInt16 INSTANCE_ENTRY_FLAGS_EMPTY = 0;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_00_RESULT_DISABLED = 1 << 0;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_01_RESULT_OMITTED = 1 << 1;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_02_RESERVED = 1 << 2;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_03_RESERVED = 1 << 3;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_04_VALUE_TRANSFORMED = 1 << 4;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_05_RWC_TRANSFORMED = 1 << 5;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_06_INPUT_INACTIVE = 1 << 6;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_07_BLOCK_WRITE_FAILED = 1 << 7;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_08_INCLUDES_LIMITS = 1 << 8;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_09_INCLUDES_UNITS = 1 << 9;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_10_RESERVED = 1 << 10;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_11_RESERVED = 1 << 11;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_12_LINK = 1 << 12;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_13_LINK_ARRAY_INSTANCE = 1 << 13;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_14_LINK_OBJECT_SUBFIELD = 1 << 14;
        public static readonly UInt16 INSTANCE_ENTRY_FLAG_15_RESERVED = 1 << 15;

        private UInt16 _BlockUniqueID;
        private UInt16 _Flags;
        private UInt16 _Reserved;
        private UInt16 _TypeID;
        private UInt32 _ObjectID;
        private UInt32 _DataStartPtr;
        private PayloadInfoHeader _PayloadInfoData = new PayloadInfoHeader();

        public InstanceEntry()
        {
        }

        /// <summary>
        /// Consumes 24 bytes: four 16-bit fields, the 32-bit object ID, an 8-byte offset/size pair,
        /// then the 32-bit data pointer. In the stored layout the pointer follows the payload info,
        /// so its read must stay after the pair.
        /// </summary>
        public Boolean FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
            {
                throw new System.ArgumentNullException("binaryReader");
            }

            _BlockUniqueID = binaryReader.ReadUInt16();
            _Flags = binaryReader.ReadUInt16();
            _Reserved = binaryReader.ReadUInt16();
            _TypeID = binaryReader.ReadUInt16();
            _ObjectID = binaryReader.ReadUInt32();
            _PayloadInfoData.FromStream(binaryReader);
            _DataStartPtr = binaryReader.ReadUInt32();
            return true;
        }

        /// <summary>
        /// instanceIndex goes through Convert.ToUInt32, which throws OverflowException for a
        /// negative value.
        /// </summary>
        public void ToStream(System.IO.Stream f, Int32 indent, Int32 instanceIndex,  String name, Sensor sensor, BlockIndexer blockIndexer, BinaryReader reader)
        {
            String instanceName = name;
            DictionaryObject dictionaryObject = sensor.Dictionary.GetObject((Int32)_ObjectID);
            DataValueSet dataValueSet = new DataValueSet();
            UInt16 instanceLifeTimeID = 0;
            TransformSettings transformSettings = new TransformSettings();
            // Life time ID 0 and default transform settings are passed, so the value shown is
            // untransformed.
            DataValue dataValue = dataValueSet.MakeValue(false, dictionaryObject, System.Convert.ToUInt32(instanceIndex), instanceLifeTimeID, transformSettings);
            // When no value can be made for the object, the method returns before writing
            // anything, so the entry is absent from the text output rather than written without
            // attributes.
            if (dataValue != null)
                instanceName += " object=\"" + dataValue.TextID + "\"";
            else
                return;


            // If the block indexer has no block for this ID, the value attribute is left out but
            // the entry is still written.
            MemoryBlock memoryBlock = blockIndexer.GetMemoryBlock(_BlockUniqueID);
            if (memoryBlock != null)
            {
                // The data sits at the block's stream offset plus this entry's payload offset. A
                // block at offset 1000 with OffsetBytes 16 puts the read at 1016, and SizeBytes is
                // passed as the length. The shared reader's position is changed and not restored,
                // so a caller walking the stream must reposition it afterwards.
                reader.BaseStream.Position = memoryBlock.Offset + _PayloadInfoData.OffsetBytes;
                dataValue.ReadFromStream(reader, (Int32)_PayloadInfoData.SizeBytes);
                String textValue = dataValue.ToString();
                instanceName += " value=\"" + textValue + "\"";
            }

            TextStreamFormatter.LineToStream(f, indent, "<" + instanceName + ">", "");
                indent++;
                TextStreamFormatter.LineToStream(f, indent, "BlockUniqueID", _BlockUniqueID.ToString());
                TextStreamFormatter.LineToStream(f, indent, "Flags", _Flags.ToString());
                TextStreamFormatter.LineToStream(f, indent, "ObjectID", _ObjectID.ToString());
                TextStreamFormatter.LineToStream(f, indent, "TypeID", _TypeID.ToString());
                _PayloadInfoData.ToStream(f, indent, "PayloadInfoData");
                indent--;
            // The closing tag uses the plain name, so the object and value attributes appear only
            // on the opening line.
            TextStreamFormatter.LineToStream(f, indent, "</" + name + ">", "");
        }

        public UInt16 BlockUniqueID
        {
            get
            {
                return _BlockUniqueID;
            }
        }

        public UInt16 TypeID
        {
            get
            {
                return _TypeID;
            }
        }

        public UInt32 ObjectID
        {
            get
            {
                return _ObjectID;
            }
        }

        public PayloadInfoHeader PayloadInfoData
        {
            get
            {
                return _PayloadInfoData;
            }
        }

        /// <summary>
        /// True when any bit is set, including reserved bits 2, 3, 10, 11 and 15, which have no
        /// property of their own.
        /// </summary>
        public Boolean HasFlags
        {
            get
            {
                return !(_Flags == 0);
            }
        }

        public Boolean HasFlagResultDisabled
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_00_RESULT_DISABLED) == INSTANCE_ENTRY_FLAG_00_RESULT_DISABLED);
            }
        }

        public Boolean HasFlagResultOmitted
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_01_RESULT_OMITTED) == INSTANCE_ENTRY_FLAG_01_RESULT_OMITTED);
            }
        }

        public Boolean HasFlagInputInactive
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_06_INPUT_INACTIVE) == INSTANCE_ENTRY_FLAG_06_INPUT_INACTIVE);
            }
        }

        public Boolean HasFlagIncludesLimits
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_08_INCLUDES_LIMITS) == INSTANCE_ENTRY_FLAG_08_INCLUDES_LIMITS);
            }
        }

        public Boolean HasFlagIncludesUnits
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_09_INCLUDES_UNITS) == INSTANCE_ENTRY_FLAG_09_INCLUDES_UNITS);
            }
        }

        public Boolean HasFlagLink
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_12_LINK) == INSTANCE_ENTRY_FLAG_12_LINK);
            }
        }

        public Boolean HasFlagLinkArrayInstance
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_13_LINK_ARRAY_INSTANCE) == INSTANCE_ENTRY_FLAG_13_LINK_ARRAY_INSTANCE);
            }
        }

        public Boolean HasFlagLinkObjectSubFied
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_14_LINK_OBJECT_SUBFIELD) == INSTANCE_ENTRY_FLAG_14_LINK_OBJECT_SUBFIELD);
            }
        }

        /// <summary>
        /// Tests the same bit 8 as HasFlagIncludesLimits, so the two properties always agree.
        /// </summary>
        public Boolean HasFlagLimits
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_08_INCLUDES_LIMITS) == INSTANCE_ENTRY_FLAG_08_INCLUDES_LIMITS);
            }
        }

        public Boolean HasFlagValueTransformed
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_04_VALUE_TRANSFORMED) == INSTANCE_ENTRY_FLAG_04_VALUE_TRANSFORMED);
            }
        }

        public Boolean HasFlagRWCTransformed
        {
            get
            {
                return ((_Flags & INSTANCE_ENTRY_FLAG_05_RWC_TRANSFORMED) == INSTANCE_ENTRY_FLAG_05_RWC_TRANSFORMED);
            }
        }
   }
}
