/*
 * Exercises the wire layer without a real sensor. A capture channel is driven over a loopback
 * socket, with the test playing the sensor's end. The header, version, platform and feature-flag
 * types are checked against hand-built byte streams and values. The channel test must keep its
 * order: start the channel thread, connect, wait for the connected state, then post a receive
 * buffer before each frame the sensor side sends. Export header bytes come from
 * FakeMaintenanceSensor.Reply, and the Receive helper reads the channel's replies back off the
 * socket.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;
using Xunit;

namespace BelveTor.Tests
{
    public class WireTests
    {
        // Through a capture channel on loopback: the sensor side sends an export header with
        // its payload, the channel releases the frame with an import header, and a header with an
        // unknown payload type ends the connection.
        [Fact]
        public void CaptureChannel_ReadsExportHeader_WritesReleaseImportHeader_RejectsUnknownType()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint when connecting, so runs never clash over a fixed port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var channel = new CaptureChannel("Wire test", ErrorLocationType.PORT_LIVE_INSPECTION_CAPTURE, Scope.RemoteGUIChannel,
                ChannelConstants.CAPTURED_INSPECTION_CHANNEL_TX_BUFFER_SIZE, ChannelConstants.CAPTURED_INSPECTION_CHANNEL_RX_BUFFER_SIZE, 5, 10, 2);
            // The channel raises its events from its own thread, so each one sets a
            // ManualResetEventSlim that the test thread waits on with a timeout rather than
            // checking a value at once.
            var connected = new ManualResetEventSlim();
            var aborted = new ManualResetEventSlim();
            var captured = new ManualResetEventSlim();
            var released = new ManualResetEventSlim();
            CaptureChannelEventArgs capture = null;
            uint releasedFrame = 0;
            channel.PortStateEvent += (s, e) =>
            {
                if (e.EventType == ChannelStateType.CONNECTED) connected.Set();
                if (e.EventType == ChannelStateType.CONNECTION_ABORTED) aborted.Set();
            };
            channel.CaptureEvent += (s, e) => { capture = e; captured.Set(); };
            channel.ReleasedFrameEvent += (s, e) => { releasedFrame = e.ReleasedFrameNumber; released.Set(); };
            // The channel thread is started before OpenConnection, since the connected state and
            // each received frame are reported from that thread.
            channel.StartThread();
            try
            {
                channel.OpenConnection("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, ChannelConstants.CONNECT_TIMED_OUT_MSEC);
                // AcceptSocket blocks until the channel's connect reaches the listener; the socket
                // it returns is the sensor's end of the connection.
                using (Socket sensor = listener.AcceptSocket())
                {
                    Assert.True(connected.Wait(5000));
                    var receiveBuffer = new ReceiveBuffer(0);
                    // A frame is delivered only into a buffer posted with BeginReceive, so a
                    // buffer is posted before the sensor side sends anything.
                    Assert.True(channel.BeginReceive(receiveBuffer));

                    // Reply builds an export header with the given payload type and instance,
                    // followed by the four payload bytes.
                    sensor.Send(FakeMaintenanceSensor.Reply(StandardExportHeader.PAYLOAD_TYPE_CAPTURED_INSPECTION, 7, new byte[] { 1, 2, 3, 4 }));
                    Assert.True(captured.Wait(5000));
                    Assert.Equal(StandardExportHeader.PAYLOAD_TYPE_CAPTURED_INSPECTION, capture.StandardExportHeader.PayloadType);
                    Assert.Equal(7u, capture.StandardExportHeader.PayloadInstance);
                    // The capture event hands back the very buffer that was posted, with the
                    // payload read into it and the header kept separately.
                    Assert.Same(receiveBuffer, capture.ReceiveBuffer);
                    Assert.Equal(4, receiveBuffer.BytesReceived);
                    // The payload is read little-endian, so the bytes 1, 2, 3, 4 give 0x04030201.
                    Assert.Equal(0x04030201u, receiveBuffer.Reader.ReadUInt32());

                    Assert.True(channel.SendReleaseFrame(0x01020304));
                    // Receive blocks until a whole import header has arrived. The reads below walk
                    // it field by field: 24 prefix bytes, four ushorts, two uints and four frame
                    // bytes, 44 bytes in all.
                    var import = new BinaryReader(new MemoryStream(Receive(sensor, StandardImportHeader.HEADER_SIZE_BYTES)));
                    // The prefix is a fixed 24-byte ASCII field padded with zero bytes, which are
                    // trimmed before comparing.
                    Assert.Equal(HeaderPrefixes.HEADER_PREFIX_STANDARD_IMPORT, Encoding.ASCII.GetString(import.ReadBytes(24)).TrimEnd('\0'));
                    Assert.Equal(1, import.ReadUInt16());
                    Assert.Equal(140, import.ReadUInt16());
                    Assert.Equal(1, import.ReadUInt16());
                    Assert.Equal(StandardImportHeader.IMPORT_HEADER_RELEASE_EXPORTED_FRAME, import.ReadUInt16());
                    Assert.Equal(140u, import.ReadUInt32());
                    Assert.Equal(0u, import.ReadUInt32());
                    // The frame number 0x01020304 passed to SendReleaseFrame goes out
                    // little-endian, hence the bytes 4, 3, 2, 1.
                    Assert.Equal(new byte[] { 4, 3, 2, 1 }, import.ReadBytes(4));
                    Assert.True(released.Wait(5000));
                    Assert.Equal(0x01020304u, releasedFrame);

                    // A fresh buffer is posted so that the channel is reading again when the bad
                    // header arrives.
                    Assert.True(channel.BeginReceive(new ReceiveBuffer(0)));
                    // Payload type 999 is one the export header rejects, as the theory below
                    // shows, so the channel aborts the connection instead of raising a capture.
                    sensor.Send(FakeMaintenanceSensor.Reply(999, 0, new byte[0]));
                    Assert.True(aborted.Wait(5000));
                    Assert.Equal(ChannelStateType.CONNECTION_ABORTED, channel.ChannelStatus.ChannelState);
                }
            }
            finally
            {
                // Stopping the thread and the listener in finally keeps a failed assertion from
                // leaving the thread running and the port open.
                channel.StopThread();
                listener.Stop();
            }
        }

        /// <summary>
        /// Each case feeds the same Reply bytes with an empty payload to FromStream, varying only
        /// the payload type and the byte count it is told. The cases show a header needs 44 bytes
        /// and a known type, and that type 150 is accepted.
        /// </summary>
        [Theory]
        [InlineData(2, 44, true)]       // captured inspection
        [InlineData(150, 44, true)]     // inside the firmware update range 100..199
        [InlineData(999, 44, false)]    // unknown type
        [InlineData(2, 43, false)]      // too few bytes for a header
        public void ExportHeader_FromStream_AcceptsKnownTypesOnly(ushort payloadType, int bytesAvailable, bool accepted)
        {
            var header = new StandardExportHeader();
            var reader = new BinaryReader(new MemoryStream(FakeMaintenanceSensor.Reply(payloadType, 3, new byte[0])));

            Assert.Equal(accepted, header.FromStream(reader, bytesAvailable));
        }

        /// <summary>
        /// RELEASE, BETA and an empty release type give no build number, and RELEASE and empty also
        /// drop the type. ENG and alpha, in either letter case, append the type and then the build
        /// in parentheses; for example 2.1.1, ENG and 53 give "2.1.1.ENG (53)".
        /// </summary>
        [Theory]
        [InlineData("2.1.1", "RELEASE", "53", "2.1.1")]
        [InlineData("2.1.1", "ENG", "53", "2.1.1.ENG (53)")]
        [InlineData("2.1.1", "alpha", "53", "2.1.1.alpha (53)")]
        [InlineData("2.1.1", "BETA", "53", "2.1.1.BETA")]
        [InlineData("2.1.1", "", "53", "2.1.1")]
        public void Versions_FormatByReleaseType(string version, string releaseType, string buildNumber, string formatted)
        {
            Assert.Equal(formatted, Versions.Format(version, releaseType, buildNumber));
        }

        [Fact]
        public void Versions_ParseSplitsAFormattedVersion()
        {
            // Parse reverses Format for the build-carrying form, splitting "2.1.1.ENG (53)" back
            // into 2.1.1, ENG and 53.
            Versions.Parse("2.1.1.ENG (53)", out string parsedVersion, out string parsedType, out string parsedBuild);
            Assert.Equal(new[] { "2.1.1", "ENG", "53" }, new[] { parsedVersion, parsedType, parsedBuild });
        }

        [Fact]
        public void SensorFamily_PlatformRules()
        {
            uint platformID = 0, platformVersion = 0;
            // An unset pair of 0 and 0 is replaced by platform 6000, version 1; the next case
            // shows that a pair already set is left as it is.
            SensorFamily.HackUnsettedPlatformIDAndVersion(ref platformID, ref platformVersion);
            Assert.Equal(new uint[] { 6000, 1 }, new[] { platformID, platformVersion });

            platformID = 5010;
            platformVersion = 3;
            SensorFamily.HackUnsettedPlatformIDAndVersion(ref platformID, ref platformVersion);
            Assert.Equal(new uint[] { 5010, 3 }, new[] { platformID, platformVersion });

            // The character after VE200G becomes x to give the generic model, while a model
            // without that form, such as IVUTG, comes back unchanged.
            Assert.Equal("VE200GxA", SensorFamily.PlatformIdentifier.ModelAsGenericModel("VE200G1A"));
            Assert.Equal("IVUTG", SensorFamily.PlatformIdentifier.ModelAsGenericModel("IVUTG"));

            var iVu = new SensorFamily("F1", "S1", "I1", 5000, 1, SensorFamily.BANNER_SENSOR_MODEL_IVUTG, "P1", "T1", "emu", "emu.exe", 752, 480);
            Assert.False(iVu.IsVEEmulator);
            // An empty first constructor argument is rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                new SensorFamily("", "S1", "I1", 5000, 1, "IVUTG", "P1", "T1", "emu", "emu.exe", 752, 480));
        }

        [Fact]
        public void CompatiblePlatformList_ReadsNodesAndChecksInclusiveVersionRanges()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // Nine uints, 36 bytes, are written little-endian. The last six read as two nodes:
            // platform 6000 with versions 1 to 3, and platform 5010 with versions 2 to 2, as the
            // checks below bear out.
            foreach (uint field in new uint[] { 1, 36, 2, 6000, 1, 3, 5010, 2, 2 })
                writer.Write(field);
            stream.Position = 0;
            var platforms = new CompatiblePlatformAndVersionInfo();

            Assert.True(platforms.FromStream(stream));
            // Range bounds are inclusive: 6000 passes at 3 and fails at 4, and 5010 fails at 1,
            // which lies below its range.
            Assert.True(platforms.IsPlatformSupported(6000, 3));
            Assert.False(platforms.IsPlatformSupported(6000, 4));
            Assert.False(platforms.IsPlatformSupported(5010, 1));
            Assert.True(platforms.IsPlatformSupportedRaw(0, 0));    // unset is platform 6000 version 1
            // A stream of only three fields is rejected, with FromStream returning false rather
            // than throwing.
            Assert.False(new CompatiblePlatformAndVersionInfo().FromStream(new MemoryStream(new byte[] { 1, 0, 0, 0, 12, 0, 0, 0, 5, 0, 0, 0 })));
        }

        /// <summary>
        /// The sample versions show each feature switching on as the protocol version rises: data
        /// export by 109, measure tool 2 by 110 and the bandwidth limit by 126, with none on at 0.
        /// The match-inputs sensitivity flag stays off in every case.
        /// </summary>
        [Theory]
        [InlineData(0, false, false, false)]
        [InlineData(109, true, false, false)]
        [InlineData(110, true, true, false)]
        [InlineData(126, true, true, true)]
        public void FeatureFlags_FollowProtocolVersion(int protocolVersion, bool dataExport, bool measureTool2, bool bandwidthLimit)
        {
            var flags = new FeatureFlags();
            flags.SetProtocolVersion(protocolVersion);

            Assert.Equal(dataExport, flags.SupportsFeatureDataExport);
            Assert.Equal(measureTool2, flags.SupportsMeasureTool_2);
            Assert.Equal(bandwidthLimit, flags.SupportsVMBandwidthLimit);
            Assert.False(flags.SupportsMatchInputsSensitivity);
        }

        /// <summary>
        /// Reads exactly length bytes. Socket.Receive can return fewer bytes than asked for, so the
        /// helper loops on the remaining count.
        /// </summary>
        private static byte[] Receive(Socket socket, int length)
        {
            var bytes = new byte[length];
            int received = 0;
            // With this timeout, a missing reply makes Receive throw after five seconds instead of
            // hanging the test.
            socket.ReceiveTimeout = 5000;
            while (received < length)
            {
                int count = socket.Receive(bytes, received, length - received, SocketFlags.None);
                // A count of 0 means the peer closed the connection before all the bytes arrived,
                // which fails the test.
                Assert.True(count > 0);
                received += count;
            }
            return bytes;
        }
    }
}
