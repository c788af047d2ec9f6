/*
 * Turns the field bytes of a sensor's discovery reply into typed properties.
 * DiscoveryPacket.ParseDiscoveryPacket hands FromFields the bytes that follow the tag and ID.
 * FromFields builds a packet with default values, cuts the text at the first zero byte, splits it
 * into Key=Value fields and passes each one to SetField. SetField maps the keys it knows onto
 * properties and parses numbers with the invariant culture. The LoginResponse setter keeps
 * HasResponse in step with the response value, and IsConnected is worked out from ConnectionState.
 */
using System.Globalization;
using System.Text;

using BelveTor.Networking;

namespace BelveTor.Model
{
    /// <summary>
    /// A sensor's answer to a discovery broadcast. After the tag and ID come ASCII fields
    /// "Key=Value" separated by commas and ended by a zero byte, the same form as the client's
    /// "iVu+SETI" and "iVu+LGIN" packets (MAC, Name, IP, NetMask, Gateway, BLgnReqId, BLgnTkn keep
    /// those packets' keys). Values hold no commas. Fields that are missing keep their defaults;
    /// unknown keys are skipped.
    /// </summary>
    public class DiscoveryReplyPacket : DiscoveryPacket
    {
        /// <summary>
        /// Backs HasResponse. Only the LoginResponse setter writes it, so it is true exactly when
        /// the last value assigned was zero or more.
        /// </summary>
        private bool _HasLoginResponse;

        public DiscoveryReplyPacket(uint packetNumericID) : base(PacketType.REPLY, packetNumericID)
        {
            // These defaults stay in place for any field the reply leaves out. Numeric properties
            // not set here stay 0, and SecurityEnabled stays false.
            MACAddress = new MACAddress();
            IPAddress = new IPv4Address();
            SubNetMask = new IPv4Address();
            GatewayAddress = new IPv4Address();
            Name = "";
            DeviceType = "";
            SoftwareVersion = "";
            BuildNumber = "";
            ReleaseType = "";
            ReleaseLabel = "";
            SeriesID = "";
            FamilyID = "";
            SerialNumber = "";
            EthernetLinkStatus = "";
            // ONLINE is neither of the two connected states, so IsConnected reads false until a
            // ConnectionState field says otherwise.
            ConnectionState = ConnectionStateType.ONLINE;
            // -1 goes through the setter, so a reply without BLgnRsp reports HasResponse as false.
            LoginResponse = -1;
        }

        public int PacketVersion { get; set; }
        public MACAddress MACAddress { get; set; }
        public IPv4Address IPAddress { get; set; }
        public IPv4Address SubNetMask { get; set; }
        public IPv4Address GatewayAddress { get; set; }
        public string Name { get; set; }
        public string DeviceType { get; set; }
        public string SoftwareVersion { get; set; }
        public string BuildNumber { get; set; }
        public string ReleaseType { get; set; }
        public string ReleaseLabel { get; set; }
        public string SeriesID { get; set; }
        public string FamilyID { get; set; }
        public string SerialNumber { get; set; }
        public int ActiveInspectionSlotNumber { get; set; }
        public ConnectionStateType ConnectionState { get; set; }
        public int TotalRemoteGUIConnections { get; set; }
        public int TotalEquipmentConnections { get; set; }
        public string EthernetLinkStatus { get; set; }
        public uint PassCount { get; set; }
        public uint FailCount { get; set; }
        public uint MissedTriggerCount { get; set; }
        public uint MaxNameLength { get; set; }
        public bool SecurityEnabled { get; set; }
        public uint LoginRequestId { get; set; }

        /// <summary>
        /// The sensor's answer to a UDP login; -1 when the reply carries none.
        /// </summary>
        public int LoginResponse
        {
            get { return _LoginResponse; }
            set
            {
                // Both fields are set together so they cannot drift apart: BLgnRsp=0 gives
                // HasResponse true, while BLgnRsp=-2 stores -2 and gives false.
                _LoginResponse = value;
                _HasLoginResponse = value >= 0;
            }
        }
        private int _LoginResponse;

        public uint LoginToken { get; set; }

        /// <summary>
        /// True when a GUI holds a connection to the sensor.
        /// </summary>
        public bool IsConnected
        {
            get { return ConnectionState == ConnectionStateType.CONNECTED_TO_GUI || ConnectionState == ConnectionStateType.CONNECTED_TO_REMOTE_GUI; }
        }

        /// <summary>
        /// True when the reply answers a UDP login (it carries BLgnRsp).
        /// </summary>
        public bool HasResponse()
        {
            return _HasLoginResponse;
        }

        /// <summary>
        /// Builds a reply from its field bytes (what follows the tag and ID).
        /// </summary>
        public static DiscoveryReplyPacket FromFields(uint packetNumericID, byte[] fieldBytes)
        {
            DiscoveryReplyPacket packet = new DiscoveryReplyPacket(packetNumericID);

            // Only the text up to the first zero byte is kept; if there is no zero byte, the whole
            // array is parsed.
            string text = Encoding.ASCII.GetString(fieldBytes);
            int end = text.IndexOf('\0');
            if (end >= 0)
                text = text.Substring(0, end);

            // Splitting on commas works only because values hold no commas. An empty segment, such
            // as the one after a trailing comma, has no '=' and is skipped below.
            foreach (string field in text.Split(','))
            {
                // eq <= 0 skips segments with no '=' and segments with an empty key such as "=5".
                // Only the first '=' splits the field, so "Name=a=b" sets Name to "a=b".
                int eq = field.IndexOf('=');
                if (eq <= 0)
                    continue;
                // When a key appears twice, the later value overwrites the earlier one.
                packet.SetField(field.Substring(0, eq), field.Substring(eq + 1));
            }
            return packet;
        }

        private void SetField(string key, string value)
        {
            // The switch matches keys case-sensitively. A key that matches no case is ignored.
            switch (key)
            {
                // int.Parse throws FormatException or OverflowException on a malformed or
                // out-of-range number, and the exception leaves FromFields, so one bad numeric
                // field fails the whole reply.
                case "PacketVersion": PacketVersion = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "MAC": MACAddress = MACAddress.FromString(value); break;
                case "IP": IPAddress = IPv4Address.Parse(value); break;
                case "NetMask": SubNetMask = IPv4Address.Parse(value); break;
                case "Gateway": GatewayAddress = IPv4Address.Parse(value); break;
                case "Name": Name = value; break;
                case "DeviceType": DeviceType = value; break;
                case "SoftwareVersion": SoftwareVersion = value; break;
                case "BuildNumber": BuildNumber = value; break;
                case "ReleaseType": ReleaseType = value; break;
                case "ReleaseLabel": ReleaseLabel = value; break;
                case "SeriesID": SeriesID = value; break;
                case "FamilyID": FamilyID = value; break;
                case "SerialNumber": SerialNumber = value; break;
                case "InspectionSlot": ActiveInspectionSlotNumber = int.Parse(value, CultureInfo.InvariantCulture); break;
                // The number is cast without checking that it is a defined ConnectionStateType
                // member, so an unknown code is kept as it is.
                case "ConnectionState": ConnectionState = (ConnectionStateType)int.Parse(value, CultureInfo.InvariantCulture); break;
                case "RemoteGUIConnections": TotalRemoteGUIConnections = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "EquipmentConnections": TotalEquipmentConnections = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "EthernetLinkStatus": EthernetLinkStatus = value; break;
                case "PassCount": PassCount = uint.Parse(value, CultureInfo.InvariantCulture); break;
                case "FailCount": FailCount = uint.Parse(value, CultureInfo.InvariantCulture); break;
                case "MissedTriggers": MissedTriggerCount = uint.Parse(value, CultureInfo.InvariantCulture); break;
                case "MaxNameLength": MaxNameLength = uint.Parse(value, CultureInfo.InvariantCulture); break;
                // Only the exact text "1" enables security; "true" or "01" give false.
                case "SecurityEnabled": SecurityEnabled = value == "1"; break;
                case "BLgnReqId": LoginRequestId = uint.Parse(value, CultureInfo.InvariantCulture); break;
                // Assigning through the property also sets HasResponse.
                case "BLgnRsp": LoginResponse = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "BLgnTkn": LoginToken = uint.Parse(value, CultureInfo.InvariantCulture); break;
            }
        }
    }
}
