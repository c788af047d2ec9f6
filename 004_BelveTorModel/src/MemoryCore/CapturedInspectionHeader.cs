/*
 * Parses one captured-inspection record from a binary stream and dumps it as indented text.
 * FromStream reads, strictly in stream order, a standard block header, the frame, status, reserved
 * and slot words, a fixed 400-byte name field, the CRC and index words, a length-prefixed
 * calibration block padded out to 2048 bytes, and then the input and output payload info headers.
 * The reader must sit at the start of the record. ToStream writes every parsed value except the
 * calibration settings as tagged lines. The properties expose the parsed values read-only.
 */
namespace BelveTor.Model.MemoryCore
{
    using Model.Common;
    using System;
    using System.IO;

    /// <summary>
    /// Implements the header for a captured inspection.
    /// </summary>
    public class CapturedInspectionHeader
    {
        /// <summary>
        /// Byte width of the name field in the stream. All 400 bytes are consumed whatever the
        /// name's length, so the fields after it stay aligned.
        /// </summary>
        public static readonly UInt32 MAX_INSPECTION_TEXT_ID_LENGTH = 400;
        /// <summary>
        /// Fixed space the calibration block occupies in the stream. A shorter declared block is
        /// followed by padding up to this size.
        /// </summary>
        public static readonly UInt32 TRANSFORM_SETTINGS_MAXIMUM_SIZE = 2048;

        /// <summary>Frame number.</summary>
        private UInt32 _FrameNumber;

        /// <summary>Pass Fail Status.</summary>
        private UInt16 _PassFailStatus;

        /// <summary>Teach Status.</summary>
        private UInt16 _TeachStatus;

        /// <summary>Reserved.</summary>
        private UInt16 _Reserved;

        /// <summary>Slot number.</summary>
        private UInt16 _SlotNumber;

        /// <summary>Inspection Name.</summary>
        private String _InspectionName = "";

        /// <summary>CRC.</summary>
        private UInt32 _CRC;

        /// <summary>Change set index.</summary>
        private UInt32 _ChangeSetIndex;

        /// <summary>Layout index.</summary>
        private UInt32 _LayoutIndex;

        /// <summary>Calibration settings.</summary>
        private TransformSettings _CalibrationSettings = new TransformSettings();

        /// <summary>StandardBlockHeader.</summary>
        private StandardBlockHeader _StandardHeader = new StandardBlockHeader();

        /// <summary>PayloadInfoInputs.</summary>
        private PayloadInfoHeader _PayloadInfoInputs = new PayloadInfoHeader();

        /// <summary>PayloadInfoOutputs.</summary>
        private PayloadInfoHeader _PayloadInfoOutputs = new PayloadInfoHeader();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CapturedInspectionHeader()
        {
        } // End of CapturedInspectionHeader

        /// <summary>
        /// Populates from a given binary reader.
        /// </summary>
        /// <param name="binaryReader">Binary Reader.</param>
        /// <returns>True on success else false.</returns>
        public bool FromStream(BinaryReader binaryReader)
        {
            UInt32 calibrationSize = 0;
            int remainingBytes = 0;
            bool nullCodeFound = false;

            if (binaryReader == null)
                throw new ArgumentNullException("binaryReader");

            // The standard header comes first in the layout, so it must be read before any of the
            // fields below.
            _StandardHeader.FromStream(binaryReader);

            _FrameNumber = binaryReader.ReadUInt32();
            _PassFailStatus = binaryReader.ReadUInt16();
            _TeachStatus = binaryReader.ReadUInt16();
            _Reserved = binaryReader.ReadUInt16();
            _SlotNumber = binaryReader.ReadUInt16();

            nullCodeFound = false;
            _InspectionName = "";
            // Every byte of the field is read, even after the terminator, so the reader always
            // advances exactly 400 bytes. For example, the bytes 'A', 'B', 0, 'C' then zeros give
            // "AB"; the 'C' after the first zero is dropped.
            for (int textIndex = 0; textIndex < MAX_INSPECTION_TEXT_ID_LENGTH; textIndex++)
            {
                byte ch = binaryReader.ReadByte();
                if (ch == 0)
                {
                    nullCodeFound = true;
                }
                else if (nullCodeFound == false)
                {
                    // Each byte becomes one UTF-16 char with the same numeric value, so no
                    // multi-byte encoding is decoded.
                    _InspectionName += Convert.ToChar(ch).ToString();
                }
            }

            _CRC = binaryReader.ReadUInt32();
            _ChangeSetIndex = binaryReader.ReadUInt32();
            _LayoutIndex = binaryReader.ReadUInt32();
            // The declared calibration size precedes the calibration data. Convert.ToInt32 below
            // throws OverflowException for sizes above int.MaxValue.
            calibrationSize = binaryReader.ReadUInt32();
            _CalibrationSettings.FromStream(binaryReader, Convert.ToInt32(calibrationSize));
            // The skip is worked out from the declared size, not from how far the reader actually
            // moved. A size of 300 skips 1748 bytes. A size of 2048 or more skips nothing.
            if (calibrationSize < TRANSFORM_SETTINGS_MAXIMUM_SIZE)
            {
                remainingBytes = Convert.ToInt32(TRANSFORM_SETTINGS_MAXIMUM_SIZE - calibrationSize);
                // Moving Position directly needs a seekable base stream.
                binaryReader.BaseStream.Position += remainingBytes;
            }

            // Inputs are read before outputs; the order must match the stream layout.
            _PayloadInfoInputs.FromStream(binaryReader);
            _PayloadInfoOutputs.FromStream(binaryReader);

            // Short input shows up as an exception from the reader, never as a false return.
            return true;            
        } // End of FromStream

        /// <summary>
        /// Populates to a given stream.
        /// </summary>
        /// <param name="f">Destination stream.</param>
        /// <param name="indent">Indent level.</param>
        /// <param name="name">Name of this object.</param>
        public void ToStream(Stream f, int indent, String name)
        {
            // The opening tag uses the caller's indent. Children are written one level deeper, and
            // the closing tag restores the original level.
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            indent++;

            // The nested header writes its own tagged block at the child indent.
            _StandardHeader.ToStream(f, indent, "StandardHeader");

            TextStreamFormatter.LineToStream(f, indent, "FrameNumber", _FrameNumber.ToString());
            TextStreamFormatter.LineToStream(f, indent, "PassFailStatus", _PassFailStatus.ToString());
            TextStreamFormatter.LineToStream(f, indent, "TeachStatus", _TeachStatus.ToString());
            TextStreamFormatter.LineToStream(f, indent, "Reserved", _Reserved.ToString());
            TextStreamFormatter.LineToStream(f, indent, "SlotNumber", _SlotNumber.ToString());
            TextStreamFormatter.LineToStream(f, indent, "InspectionName", _InspectionName);

            TextStreamFormatter.LineToStream(f, indent, "CRC", _CRC.ToString());
            TextStreamFormatter.LineToStream(f, indent, "ChangeSetIndex", _ChangeSetIndex.ToString());
            TextStreamFormatter.LineToStream(f, indent, "LayoutIndex", _LayoutIndex.ToString());

            _PayloadInfoInputs.ToStream(f, indent, "PayloadInfoInputs");
            _PayloadInfoOutputs.ToStream(f, indent, "PayloadInfoOutputs");
            indent--;
            TextStreamFormatter.LineToStream(f, indent, "</" + name + ">", "");
        } // End of ToStream

        /// <summary>Gets Frame Number.</summary>        
        public UInt32 FrameNumber
        {
            get { return _FrameNumber; }
        }

        /// <summary>Gets Pass Fail Status.</summary>        
        public UInt16 PassFailStatus
        {
            get { return _PassFailStatus; }
        }

        /// <summary>Gets Teach Status.</summary>        
        public UInt16 TeachStatus
        {
            get { return _TeachStatus; }
        }

        /// <summary>Gets Reserved.</summary>        
        public UInt16 Reserved
        {
            get { return _Reserved; }
        }

        /// <summary>Gets Slot Number.</summary>        
        public UInt16 SlotNumber
        {
            get { return _SlotNumber; }
        }

        /// <summary>Gets Inspection Name.</summary>        
        public String InspectionName
        {
            get { return _InspectionName; }
        }

        /// <summary>Gets CRC.</summary>        
        public UInt32 CRC
        {
            get { return _CRC; }
        }

        /// <summary>Gets Change Set Index.</summary>        
        public UInt32 ChangeSetIndex
        {
            get { return _ChangeSetIndex; }
        }

        /// <summary>Gets layout index.</summary>
        public UInt32 LayoutIndex
        {
            get { return _LayoutIndex; }
        }

        /// <summary>Gets calibration settings.</summary>        
        public TransformSettings CalibrationSettings
        {
            get { return _CalibrationSettings; }
        }

        /// <summary>Gets payload info inputs.</summary>        
        public PayloadInfoHeader PayloadInfoInputs
        {
            get { return _PayloadInfoInputs; }
        }

        /// <summary>Gets payload info outputs.</summary>        
        public PayloadInfoHeader PayloadInfoOutputs
        {
            get { return _PayloadInfoOutputs; }
        }
    } // End of class CapturedInspectionHeader
} // End of namespace BelveTor.Model.MemoryCore
