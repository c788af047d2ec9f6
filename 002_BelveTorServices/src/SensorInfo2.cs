using System.Runtime.InteropServices;

namespace BelveTor.Services
{
    /// <summary>
    /// The sensor info block the maintenance channel downloads (payload of export type
    /// PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO), laid out byte for byte: the firmware protocol version
    /// (Int32, little-endian), then the series name as 32 ASCII bytes padded with zeros.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SensorInfo2
    {
        public int FirmwareProtocolVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Series;
    }
}
