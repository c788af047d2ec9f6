// Stand-in for the sensor's end of the maintenance channel (TCP 38512): it reads one import
// header (140 bytes, then its payload) per request and answers with one export header (44 bytes,
// then a payload where the request asks for data). Here: sensor info, login required, login.
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

using BelveTor.Model.MemoryCore;
using BelveTor.Model.UserProfiles;
using BelveTor.Services;

namespace BelveTor.Stubs
{
    public partial class StubMaintenancePort
    {
        private readonly SensorStub _Sensor;

        public StubMaintenancePort(SensorStub sensor)
        {
            _Sensor = sensor;
        }

        /// <summary>Answers requests until the client closes the channel.</summary>
        public void Serve(Socket socket)
        {
            using (NetworkStream stream = new NetworkStream(socket))
            {
                BinaryReader reader = new BinaryReader(stream);
                byte[] header;
                while ((header = ReadExactly(reader, StandardImportHeader.HEADER_SIZE_BYTES)) != null)
                {
                    // Prefix, version, size and protocol version come first (30 bytes), then the
                    // payload type, the header size again and the payload size; the union follows.
                    ushort payloadType = BitConverter.ToUInt16(header, 30);
                    uint payloadSize = BitConverter.ToUInt32(header, 36);
                    byte[] union = new byte[StandardImportHeader.UNION_MAXIMUM_SIZE_BYTES];
                    Array.Copy(header, 40, union, 0, union.Length);
                    byte[] payload = ReadExactly(reader, (int)payloadSize);
                    if (payload == null)
                        return;
                    if (AnswerMaintenance(payloadType, union, payload, stream))
                        continue;

                    byte[] reply = Answer(payloadType, union);
                    stream.Write(reply, 0, reply.Length);
                }
            }
        }

        private byte[] Answer(ushort payloadType, byte[] union)
        {
            if (payloadType == StandardImportHeader.IMPORT_HEADER_DOWNLOAD_SENSOR_INFO)
            {
                SensorInfo2 info = new SensorInfo2 { FirmwareProtocolVersion = _Sensor.FirmwareProtocolVersion, Series = _Sensor.SeriesID };
                return SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO, 1, ToBytes(info));
            }
            if (payloadType == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_REQUIRED)
            {
                return SensorStub.ExportFrame((ushort)(_Sensor.IsLoginRequired ? StandardExportHeader.EXPORT_HEADER_USER_LOGIN_REQUIRED : StandardExportHeader.EXPORT_HEADER_USER_LOGIN_NOT_REQUIRED), 0);
            }
            if (payloadType >= StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT && payloadType <= StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_NETWORK_ADDR_AND_NAME)
            {
                return Login(union);
            }
            // Anything else gets the reply the client takes for a refused request.
            return SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_BAD_PARAMETER, payloadType);
        }

        /// <summary>
        /// The union holds the user name (first 32 bytes) and the password hash as the client
        /// makes it (next 32 bytes); the user table's password is hashed the same way.
        /// </summary>
        private byte[] Login(byte[] union)
        {
            string user = Encoding.ASCII.GetString(union, 0, 32).TrimEnd('\0');
            byte[] hash = new byte[32];
            Array.Copy(union, 32, hash, 0, 32);

            string password;
            if (!_Sensor.Users.TryGetValue(user, out password))
                return SensorStub.ExportFrame((ushort)StandardExportHeader.EXPORT_HEADER_USER_LOGIN_FAILED_USERNAME_NOT_FOUND, 0);
            if (Convert.ToBase64String(UserProfile.CalculateMd5HashHex(password)) != Convert.ToBase64String(hash))
                return SensorStub.ExportFrame((ushort)StandardExportHeader.EXPORT_HEADER_USER_LOGIN_FAILED_INCORRECT_PASSWORD, 0);
            return SensorStub.ExportFrame((ushort)StandardExportHeader.EXPORT_HEADER_USER_LOGIN_SUCCESS, _Sensor.LoginToken);
        }

        private static byte[] ToBytes(SensorInfo2 info)
        {
            int size = Marshal.SizeOf(typeof(SensorInfo2));
            byte[] bytes = new byte[size];
            IntPtr memory = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(info, memory, false);
                Marshal.Copy(memory, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
            return bytes;
        }

        /// <summary>Reads count bytes; null when the client closed the channel first.</summary>
        private static byte[] ReadExactly(BinaryReader reader, int count)
        {
            byte[] bytes = reader.ReadBytes(count);
            return bytes.Length == count ? bytes : null;
        }
    }
}
