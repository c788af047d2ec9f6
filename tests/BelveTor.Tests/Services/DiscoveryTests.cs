using System.IO;
using System.Linq;
using System.Text;
using BelveTor.Model;
using Xunit;

namespace BelveTor.Tests
{
    public class DiscoveryTests
    {
        // The client's own broadcast ("iVu+DISC" and its ID) parses as a broadcast; too few bytes
        // or another tag are no discovery packet.
        [Fact]
        public void Parse_TellsBroadcastFromReply_AndRejectsOthers()
        {
            byte[] broadcast = Encoding.ASCII.GetBytes("iVu+DISC").Concat(new byte[] { 0x78, 0x56, 0x34, 0x12 }).ToArray();
            DiscoveryPacket packet = DiscoveryPacket.ParseDiscoveryPacket(new BinaryReader(new MemoryStream(broadcast)), broadcast.Length);
            Assert.IsType<DiscoveryBroadcastPacket>(packet);
            Assert.Equal(PacketType.BROADCAST, packet.PacketType);
            Assert.Equal(0x12345678u, packet.PacketUniqueID);

            Assert.Null(DiscoveryPacket.ParseDiscoveryPacket(new BinaryReader(new MemoryStream(broadcast)), 11));
            byte[] other = Encoding.ASCII.GetBytes("iVu+SETI").Concat(new byte[4]).ToArray();
            Assert.Null(DiscoveryPacket.ParseDiscoveryPacket(new BinaryReader(new MemoryStream(other)), other.Length));
        }
    }
}
