using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;
using Xunit;

namespace BelveTor.Tests
{
    public class ScopeServerTests
    {
        // A scope viewer on loopback gets the table of contents, then event packets that show
        // a pulse made in this process; the viewers after it get theirs in turn.
        [Fact]
        public void Client_ReceivesTableOfContentsAndPulse()
        {
            Assert.True(ScopeServer.StartServer());
            var listener = (TcpListener)typeof(ScopeServer).GetField("_TCPListener", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var endPoint = (IPEndPoint)listener.LocalEndpoint;
            Assert.Equal("127.0.0.1", endPoint.Address.ToString());
            Assert.InRange(endPoint.Port, 38529, 38532);

            using (var client = new TcpClient())
            {
                client.Connect(endPoint);
                client.ReceiveTimeout = 5000;
                var reader = new BinaryReader(client.GetStream());

                // Table of contents: export header, serial, tick rate, groups.
                reader.ReadBytes(24);
                Assert.Equal(1, reader.ReadUInt16());
                Assert.Equal(44, reader.ReadUInt16());
                reader.ReadUInt16();
                Assert.Equal(StandardExportHeader.PAYLOAD_TYPE_SCOPE_TOC, reader.ReadUInt16());
                Assert.Equal((uint)Scope.MAXIMUM_CHANNEL_BYTES, reader.ReadUInt32());
                reader.ReadUInt32();
                uint payloadSize = reader.ReadUInt32();
                var payload = new BinaryReader(new MemoryStream(ReadExactly(reader, (int)payloadSize)));
                Assert.Equal(1u, payload.ReadUInt32());
                payload.ReadUInt64();
                Assert.True(payload.ReadUInt32() > 0);
                Assert.Equal("RT Errors", System.Text.Encoding.ASCII.GetString(payload.ReadBytes(60)).TrimEnd('\0'));

                ScopeChannel pin = Scope.DummyScreenVM.AnnotationPoolRelease;
                pin.PulseHigh(1);

                // Event packets: count, length, then index, ticks and the channel map per event.
                bool pulseSeen = false;
                DateTime deadline = DateTime.UtcNow.AddSeconds(5);
                while (!pulseSeen && DateTime.UtcNow < deadline)
                {
                    uint count = reader.ReadUInt32();
                    Assert.Equal(count * (12 + (uint)Scope.MAXIMUM_CHANNEL_BYTES), reader.ReadUInt32());
                    for (uint i = 0; i < count; i++)
                    {
                        reader.ReadUInt32();
                        reader.ReadUInt64();
                        byte[] map = ReadExactly(reader, Scope.MAXIMUM_CHANNEL_BYTES);
                        pulseSeen |= (map[pin.ByteIndex] & pin.BitMaskOR) != 0;
                    }
                }
                Assert.True(pulseSeen);
            }

            // Each next viewer, once the one before has closed, gets its table of contents.
            for (int viewer = 2; viewer <= 3; viewer++)
            {
                using (var client = new TcpClient())
                {
                    client.Connect(endPoint);
                    client.ReceiveTimeout = 5000;
                    var reader = new BinaryReader(client.GetStream());
                    reader.ReadBytes(30);
                    Assert.Equal(StandardExportHeader.PAYLOAD_TYPE_SCOPE_TOC, reader.ReadUInt16());
                }
            }
        }

        // The captured event type loads in a 64-bit process, which refuses a reference at offset
        // 12, and copies its map.
        [Fact]
        public void CapturedEvent_LoadsAndCopiesTheMap()
        {
            var map = new byte[Scope.MAXIMUM_CHANNEL_BYTES];
            map[3] = 0x20;

            var capturedEvent = new ScopeServer.CapturedEvent(5, 77, map);
            map[3] = 0;

            Assert.Equal(5u, capturedEvent.EventIndex);
            Assert.Equal(0x20, capturedEvent.EventMap[3]);
        }

        private static byte[] ReadExactly(BinaryReader reader, int length)
        {
            byte[] bytes = reader.ReadBytes(length);
            Assert.Equal(length, bytes.Length);
            return bytes;
        }
    }
}
