/*
 * A fake sensor listens on a fixed loopback address at the maintenance port and serves one client
 * connection on a background thread. For each request it reads a fixed-size import header, takes
 * the payload type and payload size from it, reads and discards the payload, and sends whatever
 * the answer function returns for that type. Reply and SensorInfo build the byte arrays such
 * answer functions return. Dispose stops the listener and closes the connection, and the serving
 * thread then ends quietly on the resulting socket exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BelveTor.Model.MemoryCore;
using BelveTor.Services;

namespace BelveTor.Tests
{
    /// <summary>
    /// Test stand-in for a sensor's maintenance port (38512) on its own loopback address: for each
    /// 140-byte import header (and its payload) it sends what the answer function returns for the
    /// request's payload type.
    /// </summary>
    internal sealed class FakeMaintenanceSensor : IDisposable
    {
        public const string Address = "127.0.0.3";
        private readonly TcpListener _Listener;
        private readonly Thread _Thread;
        private readonly Func<ushort, byte[]> _Answer;
        private Socket _Socket;

        public FakeMaintenanceSensor(Func<ushort, byte[]> answer)
        {
            _Answer = answer;
            _Listener = new TcpListener(IPAddress.Parse(Address), ServicePortAssignments.MaintenanceChannel);
            // ReuseAddress lets one test after another bind the same address and port while an
            // earlier socket may still be closing.
            _Listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _Listener.Start();
            // As a background thread, a serving loop still blocked in Accept or Receive does not
            // keep the test process alive.
            _Thread = new Thread(Serve) { IsBackground = true };
            _Thread.Start();
        }

        private void Serve()
        {
            try
            {
                _Socket = _Listener.AcceptSocket();
                while (true)
                {
                    byte[] header = Receive(StandardImportHeader.HEADER_SIZE_BYTES);
                    if (header == null)
                        return;
                    // Fields are read at fixed offsets in machine byte order: the payload type at
                    // byte 30 and the payload size at bytes 36 to 39.
                    ushort payloadType = BitConverter.ToUInt16(header, 30);
                    uint payloadSize = BitConverter.ToUInt32(header, 36);
                    // The payload must be consumed even though it is unused, so that the next
                    // Receive starts at the following header.
                    if (payloadSize > 0 && Receive((int)payloadSize) == null)
                        return;
                    // A null answer sends nothing, so the client's request goes unanswered.
                    byte[] answer = _Answer(payloadType);
                    if (answer != null)
                        _Socket.Send(answer);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private byte[] Receive(int length)
        {
            var bytes = new byte[length];
            int received = 0;
            while (received < length)
            {
                int count = _Socket.Receive(bytes, received, length - received, SocketFlags.None);
                // A count of 0 means the peer closed the connection, which ends the serving loop
                // through the null return.
                if (count <= 0)
                    return null;
                received += count;
            }
            return bytes;
        }

        /// <summary>An export header of the given type and instance, followed by the payload.</summary>
        public static byte[] Reply(ushort payloadType, uint payloadInstance, byte[] payload = null)
        {
            payload = payload ?? new byte[0];
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            new StandardExportHeader(1, 44, 1, payloadType, payloadInstance, 0, (uint)payload.Length).ToStream(writer);
            writer.Write(payload);
            return stream.ToArray();
        }

        /// <summary>The sensor info block: protocol version, then the series as 32 ASCII bytes.</summary>
        public static byte[] SensorInfo(string series, int firmwareProtocolVersion)
        {
            // Four bytes of version and 32 of series; a shorter series leaves zero padding, and
            // one longer than 32 ASCII bytes makes CopyTo throw.
            var payload = new byte[36];
            BitConverter.GetBytes(firmwareProtocolVersion).CopyTo(payload, 0);
            Encoding.ASCII.GetBytes(series).CopyTo(payload, 4);
            return Reply(StandardExportHeader.PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO, 1, payload);
        }

        /// <summary>
        /// Stopping the listener unblocks AcceptSocket and closing the socket unblocks Receive;
        /// Serve catches the exceptions these raise.
        /// </summary>
        public void Dispose()
        {
            _Listener.Stop();
            if (_Socket != null)
                _Socket.Close();
        }
    }
}
