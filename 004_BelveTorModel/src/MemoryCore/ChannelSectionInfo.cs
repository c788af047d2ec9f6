namespace BelveTor.Model.MemoryCore
{
    using System;
    using System.IO;

    /// <summary>
    /// Implements a channel section info that provides information about a channel section.
    /// </summary>
    public class ChannelSectionInfo
    {
        /// <summary>
        /// The stream always holds exactly this many section slots, whatever SectionsTotal says.
        /// </summary>
        private const UInt16 MAXIMUM_CHANNEL_SECTIONS = 24;

        private UInt32 _MaximumStorageLocations;

        private UInt32 _ChannelEntrySizeBytes;

        private UInt32 _ChannelEntriesTotal;

        private UInt32 _SectionsTotal;

        private ChannelSectionGuideline[] _Sections;

        private PayloadInfoHeader _PayloadInfo = new PayloadInfoHeader();

        private long _StartStreamPosition;

        /// <summary>Gets maximum storage locations.</summary>
        public UInt32 MaximumStorageLocations
        {
            get
            {
                return _MaximumStorageLocations;
            }
        }

        /// <summary>Gets the channel entry size in bytes.</summary>
        public UInt32 ChannelEntrySizeBytes
        {
            get
            {
                return _ChannelEntrySizeBytes;
            }
        }

        /// <summary>Gets total channel entries.</summary>
        public UInt32 ChannelEntriesTotal
        {
            get
            {
                return _ChannelEntriesTotal;
            }
        }

        /// <summary>Gets the total amount of sections.</summary>
        public UInt32 SectionsTotal
        {
            get
            {
                return _SectionsTotal;
            }
        }

        /// <summary>Gets channel section guidelines.</summary>
        public ChannelSectionGuideline[] Sections
        {
            get
            {
                return _Sections;
            }
        }      

        /// <summary>Gets payload info.</summary>
        public PayloadInfoHeader PayloadInfo
        {
            get
            {
                return _PayloadInfo;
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

            _MaximumStorageLocations = binaryReader.ReadUInt32();
            _ChannelEntrySizeBytes = binaryReader.ReadUInt32();
            _ChannelEntriesTotal = binaryReader.ReadUInt32();
            _SectionsTotal = binaryReader.ReadUInt32();

            // The array is capped at 24 so that a larger declared total cannot overflow it.
            _Sections = new ChannelSectionGuideline[Math.Min(_SectionsTotal, (UInt32)MAXIMUM_CHANNEL_SECTIONS)];
            // All 24 slots are read so the stream stays aligned; slots beyond SectionsTotal are
            // discarded.
            for (int index = 0; index < MAXIMUM_CHANNEL_SECTIONS; index++)
            {
                ChannelSectionGuideline guideline = new ChannelSectionGuideline();
                guideline.FromStream(binaryReader);
                if (index < _SectionsTotal)
                    _Sections[index] = guideline;
            }

            _PayloadInfo.FromStream(binaryReader);

            return true;
        } // End of FromStream

        /// <summary>
        /// Populates to a given binary writer.
        /// </summary>
        /// <param name="binaryWriter">Destination writer.</param>
        /// <param name="entriesTotal">Total entries.</param>
        /// <param name="offset">Offset.</param>
        /// <returns>True on success else false.</returns>
        public bool ToStream(BinaryWriter binaryWriter, UInt32 entriesTotal, UInt32 offset)
        {
            // The entry total is replaced by the caller's value before writing, so the payload
            // size reflects the current count.
            _ChannelEntriesTotal = entriesTotal;

            if (binaryWriter == null)
                throw new ArgumentNullException("binaryWriter");

            _StartStreamPosition = (UInt32)binaryWriter.BaseStream.Position;

            binaryWriter.Write(_MaximumStorageLocations);
            binaryWriter.Write(_ChannelEntrySizeBytes);
            binaryWriter.Write(_ChannelEntriesTotal);
            binaryWriter.Write(_SectionsTotal);

            for (int index = 0; index < MAXIMUM_CHANNEL_SECTIONS; index++)
            {
                ChannelSectionGuideline guideline;
                // Unused slots are written as default guidelines, giving zero-filled entries.
                if (index < _SectionsTotal)
                {
                    // Requires _Sections to hold at least SectionsTotal entries, up to 24.
                    guideline = _Sections[index];
                }
                else
                {
                    guideline = new ChannelSectionGuideline();
                }

                guideline.ToStream(binaryWriter);
            }

            // Payload length is entries times entry size, e.g. 10 entries of 8 bytes gives 80
            // bytes at the given offset.
            _PayloadInfo.ToStream(binaryWriter, offset, _ChannelEntriesTotal * _ChannelEntrySizeBytes);

            return true;
        } // End of ToStream
    } // End of class ChannelSectionInfo
} // End of namespace BelveTor.Model.MemoryCore
