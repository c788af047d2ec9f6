namespace BelveTor.Model.MemoryCore
{
    using System;
    using System.IO;

    /// <summary>
    /// Implements a synchronization header for a change set.
    /// </summary>
    public class ChangeSetSynchHeader
    {
        /// <summary>
        /// Fixed width in bytes of the inspection name field read after the numeric fields.
        /// </summary>
        public static readonly UInt32 MAX_INSPECTION_TEXT_ID_LENGTH = 400;

        /// <summary>Change set type.</summary>
        private UInt16 _ChangeSetType;

        /// <summary>Slot number.</summary>
        private UInt16 _SlotNumber;

        /// <summary>Name of inspection.</summary>
        private String _InspectionName = "";

        /// <summary>Layout index.</summary>
        private UInt32 _LayoutIndex;

        /// <summary>Change set index.</summary>
        private UInt32 _ChangeSetIndex;

        /// <summary>CRC32.</summary>
        private UInt32 _CRC32;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ChangeSetSynchHeader()
        {
        } // End of ChangeSetSynchHeader

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            _ChangeSetType = 0;
            _SlotNumber = 0;
            _LayoutIndex = 0;
            _ChangeSetIndex = 0;
            _CRC32 = 0;
            _InspectionName = "";
        } // End of Reset

        /// <summary>
        /// Populates from a given binary reader.
        /// </summary>
        /// <param name="binaryReader">Binary Reader.</param>
        /// <returns>True on success else false.</returns>
        public bool FromStream(BinaryReader binaryReader)
        {
            bool nullCodeFound = false;
            UInt32 textId = 0;

            if (binaryReader == null)
                throw new ArgumentNullException("binaryReader");

            // Field order fixes the binary layout: type, slot, layout index, change set index,
            // CRC, then the name.
            _ChangeSetType = binaryReader.ReadUInt16();
            _SlotNumber = binaryReader.ReadUInt16();
            _LayoutIndex = binaryReader.ReadUInt32();
            _ChangeSetIndex = binaryReader.ReadUInt32();
            _CRC32 = binaryReader.ReadUInt32();

            // The name is NUL-terminated inside a fixed 400-byte field; all 400 bytes are always
            // consumed.
            nullCodeFound = false;
            _InspectionName = "";
            for (textId = 0; textId < MAX_INSPECTION_TEXT_ID_LENGTH; textId++)
            {
                byte ch = binaryReader.ReadByte();
                if (ch == 0)
                {
                    // Bytes after the first zero are read but ignored.
                    nullCodeFound = true;
                }
                else if (nullCodeFound == false)
                {
                    _InspectionName += Convert.ToChar(ch).ToString();
                }
            }

            return true;
        } // End of FromStream

        /// <summary>
        /// Populates to a given binary writer.
        /// </summary>
        /// <param name="writer">Destination writer.</param>
        /// <returns>True on success else false.</returns>
        public bool ToStream(BinaryWriter writer)
        {
            // No null check here; a null writer fails on this first call.
            writer.Write(_ChangeSetType);
            writer.Write(_SlotNumber);
            writer.Write(_LayoutIndex);
            writer.Write(_ChangeSetIndex);
            writer.Write(_CRC32);
            for (UInt32 textId = 0; textId < MAX_INSPECTION_TEXT_ID_LENGTH; textId++)
                writer.Write(textId < _InspectionName.Length ? (byte)_InspectionName[(int)textId] : (byte)0);

            return true;
        }

        /// <summary>
        /// Populates to a given stream.
        /// </summary>
        /// <param name="f">Destination stream.</param>
        /// <param name="indent">indent level.</param>
        /// <param name="name">Name of this object.</param>
        public void ToStream(Stream f, int indent, String name)
        {
            // Text dump lists the four leading numeric fields the binary writer emits.
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            indent++;
            TextStreamFormatter.LineToStream(f, indent, "ChangeSetType", _ChangeSetType.ToString());
            TextStreamFormatter.LineToStream(f, indent, "SlotNumber", _SlotNumber.ToString());
            TextStreamFormatter.LineToStream(f, indent, "LayoutIndex", _LayoutIndex.ToString());
            TextStreamFormatter.LineToStream(f, indent, "ChangeSetIndex", _ChangeSetIndex.ToString());
            indent--;
            TextStreamFormatter.LineToStream(f, indent, "</" + name + ">", "");
        } // End of ToStream

        /// <summary>Gets change set type.</summary>        
        public UInt16 ChangeSetType
        {
            get { return _ChangeSetType; }
        }

        /// <summary>Gets Slot Number.</summary>        
        public UInt16 SlotNumber
        {
            get { return _SlotNumber; }
        }

        /// <summary>Gets the layout index.</summary>
        public UInt32 LayoutIndex
        {
            get { return _LayoutIndex; }
        }

        /// <summary>Gets Change set index.</summary>        
        public UInt32 ChangeSetIndex
        {
            get { return _ChangeSetIndex; }
        }

        /// <summary>Gets CRC32.</summary>        
        public UInt32 CRC32
        {
            get { return _CRC32; }
        }

        /// <summary>Gets name of inspection.</summary>        
        public String InspectionName
        {
            get { return _InspectionName; }
        }
        
    } // End of class ChangeSetSynchHeader        
} // End of namespace BelveTor.Model.MemoryCore
