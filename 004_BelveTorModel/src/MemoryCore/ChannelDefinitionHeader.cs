/*
 * Reads and writes a channel definition block in this order: a 32-byte prefix, version and size
 * words, family, protocol, storage-size and reserved words, input and output section info, and a
 * 256-byte reserved tail. FromStream checks the remaining stream length before reading. It returns
 * false when the stream is too short, and when done it jumps to the absolute position given by the
 * header size. ToStream writes the same layout and passes each section a payload offset: inputs
 * start at the header size, outputs right after the inputs' payload. Family and protocol are kept
 * as raw words and cast to their enums on read.
 */
namespace BelveTor.Model.MemoryCore
{
    using Model.IndustrialProtocols;
    using System;
    using System.IO;

    /// <summary>
    /// Implements a channel definition header.
    /// </summary>
    public class ChannelDefinitionHeader
    {
        public const int HEADER_SIZE = 44;

        /// <summary>
        /// Prefix bytes are copied through unchanged in both directions.
        /// </summary>
        private const int HEADER_PREFIX_SIZE = 32;

        /// <summary>
        /// Length of the reserved tail, which is kept and written back as read.
        /// </summary>
        private const int HEADER_RESERVE = 256;

        private byte[] _HeaderPrefix = new byte[HEADER_PREFIX_SIZE];

        private UInt16 _HeaderVersion;

        private UInt16 _HeaderSize;

        private UInt16 _ChannelFamily;

        private UInt16 _ChannelProtocolType;

        private UInt16 _StorageLocationSizeBytes;

        private UInt16 _Reserved;

        private ChannelSectionInfo _Inputs = new ChannelSectionInfo();

        private ChannelSectionInfo _Outputs = new ChannelSectionInfo();

        private byte[] _ReservedEnd = new byte[HEADER_RESERVE];

        /// <summary>Gets header prefix.</summary>
        public byte[] HeaderPrefix
        {
            get
            {
                return _HeaderPrefix;
            }
        }

        /// <summary>Gets header version.</summary>
        public UInt16 HeaderVersion
        {
            get
            {
                return _HeaderVersion;
            }
        }

        /// <summary>Gets header size.</summary>
        public UInt16 HeaderSize
        {
            get
            {
                return _HeaderSize;
            }
        }

        /// <summary>Gets channel family.</summary>
        public ChannelFamily ChannelFamily
        {
            get
            {
                // Casting a raw word with no matching enum member still succeeds and yields an
                // unnamed enum value.
                return (ChannelFamily)_ChannelFamily;
            }
        }

        /// <summary>Gets channel protocol type.</summary>
        public IndustrialEthernetMap.ChannelProtocolType ChannelProtocolType
        {
            get
            {
                return (IndustrialEthernetMap.ChannelProtocolType)_ChannelProtocolType;
            }
        }

        /// <summary>Gets storage location size bytes.</summary>
        public UInt16 StorageLocationSizeBytes
        {
            get
            {
                return _StorageLocationSizeBytes;
            }
        }

        /// <summary>Gets channel inputs.</summary>
        public ChannelSectionInfo Inputs
        {
            get
            {
                return _Inputs;
            }
        }

        /// <summary>Gets the channel outputs.</summary>
        public ChannelSectionInfo Outputs
        {
            get
            {
                return _Outputs;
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

            // At least 36 bytes must remain: the prefix plus the version and size words.
            if (binaryReader.BaseStream.Length - binaryReader.BaseStream.Position < HEADER_PREFIX_SIZE + 4)
                return false;

            binaryReader.Read(_HeaderPrefix, 0, HEADER_PREFIX_SIZE);
            _HeaderVersion = binaryReader.ReadUInt16();
            _HeaderSize = binaryReader.ReadUInt16();

            // The rest of the declared header must be present. With a header size of 2000, 1964
            // more bytes are required. For a size below 36 the right side is negative and this
            // check always passes.
            if (binaryReader.BaseStream.Length - binaryReader.BaseStream.Position < _HeaderSize - (HEADER_PREFIX_SIZE + 4))
                return false;

            _ChannelFamily = binaryReader.ReadUInt16();
            _ChannelProtocolType = binaryReader.ReadUInt16();
            _StorageLocationSizeBytes = binaryReader.ReadUInt16();
            _Reserved = binaryReader.ReadUInt16();

            // Inputs are read before outputs, matching the write order in ToStream.
            _Inputs.FromStream(binaryReader);
            _Outputs.FromStream(binaryReader);
            binaryReader.Read(_ReservedEnd, 0, HEADER_RESERVE);
            // Position is set absolutely, so it lands just past the header only when the header
            // began at stream position 0.
            binaryReader.BaseStream.Position = _HeaderSize;

            return true;
        } // End of FromStream

        /// <summary>
        /// Populates to a given binary writer.
        /// </summary>
        /// <param name="binaryWriter">Destination writer.</param>
        /// <param name="inputEntriesTotal">Total inputs.</param>
        /// <param name="outputEntriesTotal">Total outputs.</param>
        /// <returns>True on success else false.</returns>
        public bool ToStream(BinaryWriter binaryWriter, UInt32 inputEntriesTotal, UInt32 outputEntriesTotal)
        {
            if (binaryWriter == null)
                throw new ArgumentNullException("binaryWriter");

            // Fields are written in the same order FromStream reads them.
            binaryWriter.Write(_HeaderPrefix, 0, HEADER_PREFIX_SIZE);
            binaryWriter.Write(_HeaderVersion);
            binaryWriter.Write(_HeaderSize);
            binaryWriter.Write(_ChannelFamily);
            binaryWriter.Write(_ChannelProtocolType);
            binaryWriter.Write(_StorageLocationSizeBytes);
            binaryWriter.Write(_Reserved);

            // This call also overwrites the inputs' entry count with the given total. The inputs'
            // payload is placed at the header size.
            _Inputs.ToStream(binaryWriter, inputEntriesTotal, _HeaderSize);
            // Outputs follow the inputs' payload. With a header size of 1024 and an input payload
            // of 512 bytes, the outputs' offset is 1536.
            _Outputs.ToStream(binaryWriter, outputEntriesTotal, _HeaderSize +
                _Inputs.PayloadInfo.SizeBytes);
            binaryWriter.Write(_ReservedEnd, 0, HEADER_RESERVE);

            // Always returns true; a null writer throws instead.
            return true;
        } // End of ToStream
    } // End of class ChannelDefinitionHeader
} // End of namespace BelveTor.Model.MemoryCore
