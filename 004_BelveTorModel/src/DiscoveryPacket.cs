using System.IO;
using System.Text;

namespace BelveTor.Model
{
    /// <summary>
    /// A UDP discovery packet: an 8-character ASCII tag followed by the packet's numeric ID
    /// (UInt32, little-endian). The client broadcasts "iVu+DISC"; each sensor answers with
    /// "iVu+RPLY", the ID of the broadcast it answers, and its fields as text.
    /// </summary>
    public class DiscoveryPacket
    {
        public static readonly string BROADCAST_TAG = "iVu+DISC";
        public static readonly string REPLY_TAG = "iVu+RPLY";
        public static readonly int TAG_LENGTH = 8;
        public static readonly int HEADER_LENGTH = 12;

        private readonly PacketType _PacketType;
        private readonly uint _PacketUniqueID;

        public DiscoveryPacket(PacketType packetType, uint packetNumericID)
        {
            _PacketType = packetType;
            _PacketUniqueID = packetNumericID;
        }

        public PacketType PacketType { get { return _PacketType; } }

        /// <summary>
        /// The broadcast's ID; a reply carries the ID of the broadcast it answers.
        /// </summary>
        public uint PacketUniqueID { get { return _PacketUniqueID; } }

        /// <summary>
        /// Reads one packet of byteCount bytes from the reader's position. Returns null when the
        /// bytes are too few or the tag is not a discovery tag.
        /// </summary>
        public static DiscoveryPacket ParseDiscoveryPacket(BinaryReader reader, int byteCount)
        {
            if (byteCount < HEADER_LENGTH)
                return null;

            string tag = Encoding.ASCII.GetString(reader.ReadBytes(TAG_LENGTH));
            uint packetNumericID = reader.ReadUInt32();

            if (tag == BROADCAST_TAG)
                return new DiscoveryBroadcastPacket(packetNumericID);

            if (tag == REPLY_TAG)
                return DiscoveryReplyPacket.FromFields(packetNumericID, reader.ReadBytes(byteCount - HEADER_LENGTH));

            return null;
        }
    }
}
