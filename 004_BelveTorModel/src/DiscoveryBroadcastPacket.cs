namespace BelveTor.Model
{
    /// <summary>
    /// This class encompasses a discovery broadcast packet.
    /// This packet is sent as a broadcast from the client. :)
    /// </summary>
    public class DiscoveryBroadcastPacket : DiscoveryPacket
    {
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="packetNumericID">Numeric ID unique to this packet.  Sensor responses to the sent packet use this ID.</param>
        public DiscoveryBroadcastPacket(uint packetNumericID) : base(PacketType.BROADCAST, packetNumericID)
        {
        }
    }
}
