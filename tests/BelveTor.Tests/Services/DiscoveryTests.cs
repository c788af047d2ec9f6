using System.IO;
using System.Linq;
using System.Text;
using BelveTor.Model;
using BelveTor.Networking;
using BelveTor.Services;
using Xunit;

namespace BelveTor.Tests
{
    public class DiscoveryTests
    {
        // J23: a sensor's reply, as bytes on the wire, becomes a discovered sensor; a later reply
        // from the same MAC updates that sensor and hands its login answer on.
        [Fact]
        public void Reply_RoundTripsThroughBytes_AddsThenUpdatesOneSensor()
        {
            var service = new SensorNeighborhoodDiscoveryService();
            service.RegisterSensorSeriesID(ProductFamily.BANNER_SENSOR_SERIES_VE);
            SensorNeighborhoodDiscoveryService.DiscoveryLoginServiceEventArgs login = null;
            service.LoginResponseReceived += (s, e) => login = (SensorNeighborhoodDiscoveryService.DiscoveryLoginServiceEventArgs)e;

            DiscoveryReplyPacket first = Parse(NewReply(7).ToBytes());
            Assert.Equal(PacketType.REPLY, first.PacketType);
            Assert.Equal(7u, first.PacketUniqueID);
            Assert.Equal("00:11:22:AA:BB:CC", first.MACAddress.Text);
            Assert.Equal("127.0.0.2", first.IPAddress.Text);
            Assert.Equal("255.0.0.0", first.SubNetMask.Text);
            Assert.Equal("Line 3", first.Name);
            Assert.Equal(ConnectionStateType.CONNECTED_TO_REMOTE_GUI, first.ConnectionState);
            Assert.True(first.IsConnected);
            Assert.True(first.SecurityEnabled);
            Assert.False(first.HasResponse());

            service.ProcessDiscoveryPacket(first);
            SensorDescriptor sensor = service.DiscoveredSensors.Single();
            Assert.Equal("Line 3", sensor.Name);
            Assert.Equal("VE200", sensor.DeviceType);
            Assert.Equal(ProductFamily.BANNER_SENSOR_SERIES_VE, sensor.SeriesID);
            Assert.Equal(4, sensor.CurrentInspectionSlotNumber);
            Assert.Equal(10u, sensor.PassCount);
            Assert.True(sensor.IsVESensor);
            Assert.False(sensor.IsIncompatible);
            Assert.Null(login);

            DiscoveryReplyPacket update = NewReply(8);
            update.PassCount = 11;
            update.LoginRequestId = 5;
            update.LoginResponse = 255;
            update.LoginToken = 99;
            DiscoveryReplyPacket second = Parse(update.ToBytes());
            Assert.True(second.HasResponse());

            service.ProcessDiscoveryPacket(second);
            Assert.Same(sensor, service.DiscoveredSensors.Single());
            Assert.Equal(11u, sensor.PassCount);
            Assert.Equal(255, sensor.LoginCmdResponse);
            Assert.NotNull(login);
            Assert.True(login.MacAddress.DoesMatch(sensor.MACAddress));
            Assert.Equal(5u, login.RequestId);
            Assert.Equal(255, login.LoginResponse);
            Assert.Equal(99u, login.LoginToken);
        }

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

        private static DiscoveryReplyPacket NewReply(uint id)
        {
            return new DiscoveryReplyPacket(id)
            {
                PacketVersion = 1,
                MACAddress = MACAddress.FromString("00:11:22:AA:BB:CC"),
                IPAddress = IPv4Address.Parse("127.0.0.2"),
                SubNetMask = IPv4Address.Parse("255.0.0.0"),
                GatewayAddress = IPv4Address.Parse("127.0.0.1"),
                Name = "Line 3",
                DeviceType = "VE200",
                SoftwareVersion = "1.2.3",
                SeriesID = ProductFamily.BANNER_SENSOR_SERIES_VE,
                SerialNumber = "S1",
                ActiveInspectionSlotNumber = 4,
                ConnectionState = ConnectionStateType.CONNECTED_TO_REMOTE_GUI,
                TotalRemoteGUIConnections = 1,
                PassCount = 10,
                FailCount = 2,
                MaxNameLength = 63,
                SecurityEnabled = true
            };
        }

        private static DiscoveryReplyPacket Parse(byte[] bytes)
        {
            return Assert.IsType<DiscoveryReplyPacket>(DiscoveryPacket.ParseDiscoveryPacket(new BinaryReader(new MemoryStream(bytes)), bytes.Length));
        }
    }
}
