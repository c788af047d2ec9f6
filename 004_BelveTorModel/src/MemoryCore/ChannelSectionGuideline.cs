namespace BelveTor.Model.MemoryCore
{
    using System;
    using System.IO;

    /// <summary>
    /// Implements a channel section guideline that provides guidelines about a channel section.
    /// </summary>
    public class ChannelSectionGuideline
    {
        /// <summary>
        /// Each guideline is 24 bytes: five 2-byte fields and three 4-byte fields, in this order.
        /// </summary>
        private UInt16 _StartOffset;

        private UInt16 _TotalLength;

        private UInt32 _NumericID;

        private UInt32 _DescriptionID;

        private UInt16 _ModuleNumber;

        private UInt16 _SlotNumber;

        private UInt16 _SubSlotNumber;

        private UInt16 _ReadOnly;

        private UInt32 _Reserved;

        /// <summary>Gets start offset.</summary>
        public UInt16 StartOffset
        {
            get
            {
                return _StartOffset;
            }
        }

        /// <summary>Gets total length.</summary>
        public UInt16 TotalLength
        {
            get
            {
                return _TotalLength;
            }
        }

        /// <summary>Gets numeric identifier.</summary>
        public UInt32 NumericID
        {
            get
            {
                return _NumericID;
            }
        }

        /// <summary>Gets description identifier.</summary>
        public UInt32 DescriptionID
        {
            get
            {
                return _DescriptionID;
            }
        }

        /// <summary>Gets module number.</summary>
        public UInt16 ModuleNumber
        {
            get
            {
                return _ModuleNumber;
            }
        }

        /// <summary>Gets slot number.</summary>
        public UInt16 SlotNumber
        {
            get
            {
                return _SlotNumber;
            }
        }

        /// <summary>Gets sub slot number.</summary>
        public UInt16 SubSlotNumber
        {
            get
            {
                return _SubSlotNumber;
            }
        }

        /// <summary>Gets channel read only.</summary>
        public UInt16 ReadOnly
        {
            get
            {
                return _ReadOnly;
            }
        }

        /// <summary>
        /// Populates from a given binary reader.
        /// </summary>
        /// <param name="binaryReader">Binary Reader.</param>
        /// <returns>True on success else false.</returns>
        public bool FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
                throw new ArgumentNullException("binaryReader");

            // Offset = 0:
            _StartOffset = binaryReader.ReadUInt16();
            _TotalLength = binaryReader.ReadUInt16();
            _NumericID = binaryReader.ReadUInt32();
            _DescriptionID = binaryReader.ReadUInt32();
            _ModuleNumber = binaryReader.ReadUInt16();
            _SlotNumber = binaryReader.ReadUInt16();
            _SubSlotNumber = binaryReader.ReadUInt16();
            _ReadOnly = binaryReader.ReadUInt16();
            // The reserved word is read and written back so that a round trip preserves it.
            _Reserved = binaryReader.ReadUInt32();

            return true;
        } // End of FromStream

        /// <summary>
        /// Populates to a given binary writer.
        /// </summary>
        /// <param name="binaryWriter">Destination writer.</param>
        /// <returns>True on success else false.</returns>
        public bool ToStream(BinaryWriter binaryWriter)
        {
            if (binaryWriter == null)
                throw new ArgumentNullException("binaryWriter");

            // Offset = 0:
            binaryWriter.Write(_StartOffset);
            binaryWriter.Write(_TotalLength);
            binaryWriter.Write(_NumericID);
            binaryWriter.Write(_DescriptionID);
            binaryWriter.Write(_ModuleNumber);
            binaryWriter.Write(_SlotNumber);
            binaryWriter.Write(_SubSlotNumber);
            binaryWriter.Write(_ReadOnly);
            binaryWriter.Write(_Reserved);

            return true;
        } // End of ToStream
    } // End of class ChannelSectionGuideline
} // End of namespace BelveTor.Model.MemoryCore
