// Stand-in for a VE sensor on the network (the device is not rebuilt): it answers UDP discovery,
// the maintenance channel and the command channel, and accepts the session's capture channels, on
// a loopback address of its own, from the little state it keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

using BelveTor.Model;
using BelveTor.Services;

namespace BelveTor.Stubs
{
    /// <summary>
    /// The stand-in sensor: its settings, the values it keeps, and the listeners on its address.
    /// Start opens every channel; Dispose closes them.
    /// </summary>
    public partial class SensorStub : IDisposable
    {
        /// <summary>The loopback address used when none is given.</summary>
        public static readonly string DEFAULT_ADDRESS = "127.0.0.2";

        /// <summary>The ports of the VE session's capture channels (served in StubCapturePorts.cs).</summary>
        public static readonly int[] HELD_PORTS =
        {
            ServicePortAssignments.SystemLogChannel, ServicePortAssignments.LiveDeviceStatusChannel,
            ServicePortAssignments.InspectionLogChannel, ServicePortAssignments.ChangeSetSynchChannel,
            ServicePortAssignments.BackgroundInspectionChannel, ServicePortAssignments.LiveInspectionChannel
        };

        private readonly List<TcpListener> _Listeners = new List<TcpListener>();
        private readonly List<Socket> _Connections = new List<Socket>();
        private Socket _DiscoverySocket;
        private volatile bool _IsRunning;

        public SensorStub(string address, string dictionaryPath)
        {
            Address = IPAddress.Parse(address);
            DictionaryXml = File.ReadAllText(dictionaryPath);
            Values = ReadInitialValues(DictionaryXml);
        }

        #region Settings (what discovery reports and the maintenance channel answers)

        public IPAddress Address { get; private set; }
        public string Name = "SensorStub";
        public string MACAddress = "00:23:D9:00:00:02";
        public string SubNetMask = "255.0.0.0";
        public string Gateway = "0.0.0.0";
        public string DeviceType = "VE200G1A0000";
        public string SoftwareVersion = "1.0.0";
        public string SerialNumber = "STUB0001";
        public string SeriesID = ProductFamily.BANNER_SENSOR_SERIES_VE;
        public string FamilyID = ProductFamily.BANNER_SENSOR_FAMILY_VE_WVGA;

        /// <summary>
        /// Reported as sensor info and as Sensor.Info.ProtocolVersion; below 116, so the session
        /// asks for no user profile blob.
        /// </summary>
        public int FirmwareProtocolVersion = 115;

        /// <summary>The users the maintenance channel logs in (name, password).</summary>
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "admin", "admin" } };

        /// <summary>When true, the login-required query is answered "required".</summary>
        public bool IsLoginRequired = true;

        /// <summary>The token handed out with a granted login.</summary>
        public uint LoginToken = 4711;

        #endregion

        #region State

        /// <summary>The device dictionary served as Sensor.Info.ObjectModel.</summary>
        public string DictionaryXml { get; private set; }

        /// <summary>The value text of every object of the dictionary, by dotted text ID.</summary>
        public readonly Dictionary<string, string> Values;

        /// <summary>Every request line the command channel received, in order.</summary>
        public readonly List<string> CommandLog = new List<string>();

        #endregion

        /// <summary>
        /// Binds the discovery port and every TCP channel on the stand-in's address.
        /// </summary>
        public void Start()
        {
            _IsRunning = true;

            // The program's discovery binds the same port on every address with ReuseAddress;
            // the stand-in does the same so both can bind.
            _DiscoverySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _DiscoverySocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _DiscoverySocket.EnableBroadcast = true;
            _DiscoverySocket.Bind(new IPEndPoint(Address, ServicePortAssignments.SensorDiscoveryDefaultPortNum));
            StartThread(AnswerDiscovery);

            Listen(ServicePortAssignments.MaintenanceChannel, socket => new StubMaintenancePort(this).Serve(socket));
            Listen(ServicePortAssignments.GUICommandChannel, socket => new StubCommandPort(this).Serve(socket));
            StartCapturePorts();
        }

        public void Dispose()
        {
            _IsRunning = false;
            if (_DiscoverySocket != null)
                _DiscoverySocket.Close();
            foreach (TcpListener listener in _Listeners)
                listener.Stop();
            lock (_Connections)
            {
                foreach (Socket socket in _Connections)
                    socket.Close();
            }
        }

        /// <summary>
        /// The broadcast address of the stand-in's subnet (127.255.255.255 for 127.0.0.2 and
        /// 255.0.0.0): every socket bound to the discovery port on any address gets what is sent
        /// there, as on a real network, while one bound to a single other address does not.
        /// </summary>
        public IPAddress SubnetBroadcast
        {
            get
            {
                byte[] address = Address.GetAddressBytes();
                byte[] mask = IPAddress.Parse(SubNetMask).GetAddressBytes();
                for (int i = 0; i < address.Length; i++)
                    address[i] = (byte)(address[i] | ~mask[i]);
                return new IPAddress(address);
            }
        }

        /// <summary>
        /// Answers each "iVu+DISC" broadcast with a reply built from the settings, broadcast to
        /// the discovery port of its subnet as a sensor answers.
        /// </summary>
        private void AnswerDiscovery()
        {
            byte[] buffer = new byte[SensorNeighborhoodDiscoveryService.MAX_DISCOVERY_PACKET_LENGTH];
            while (_IsRunning)
            {
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int count;
                try
                {
                    count = _DiscoverySocket.ReceiveFrom(buffer, ref sender);
                }
                catch (Exception)
                {
                    return;
                }

                DiscoveryPacket packet = DiscoveryPacket.ParseDiscoveryPacket(new BinaryReader(new MemoryStream(buffer, 0, count)), count);
                if (packet is DiscoveryBroadcastPacket)
                {
                    byte[] reply = CreateDiscoveryReply(packet.PacketUniqueID);
                    _DiscoverySocket.SendTo(reply, new IPEndPoint(SubnetBroadcast, ServicePortAssignments.SensorDiscoveryDefaultPortNum));
                }
                else if (packet == null)
                    AnswerUdpRequest(buffer, count);
            }
        }

        /// <summary>
        /// The reply to a discovery broadcast, as a sensor writes it: "iVu+RPLY", the broadcast's
        /// ID, then "Key=Value" fields joined by commas and ended by a zero byte (the layout that
        /// DiscoveryReplyPacket reads); a due login answer goes with it.
        /// </summary>
        private byte[] CreateDiscoveryReply(uint packetNumericID)
        {
            List<string> fields = new List<string>
            {
                "PacketVersion=1", "MAC=" + MACAddress, "IP=" + Address, "NetMask=" + SubNetMask, "Gateway=" + Gateway,
                "Name=" + Name, "DeviceType=" + DeviceType, "SoftwareVersion=" + SoftwareVersion, "ReleaseType=RELEASE",
                "SeriesID=" + SeriesID, "FamilyID=" + FamilyID, "SerialNumber=" + SerialNumber,
                "EthernetLinkStatus=100 Mbps", "MaxNameLength=32", "SecurityEnabled=" + (IsLoginRequired ? "1" : "0")
            };
            fields.AddRange(LoginAnswerFields());
            return Encoding.ASCII.GetBytes(DiscoveryPacket.REPLY_TAG).Concat(BitConverter.GetBytes(packetNumericID))
                .Concat(Encoding.ASCII.GetBytes(string.Join(",", fields) + "\0")).ToArray();
        }

        private void Listen(int port, Action<Socket> serve)
        {
            TcpListener listener = new TcpListener(Address, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            _Listeners.Add(listener);
            StartThread(() =>
            {
                while (_IsRunning)
                {
                    Socket socket;
                    try
                    {
                        socket = listener.AcceptSocket();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    lock (_Connections)
                        _Connections.Add(socket);
                    StartThread(() =>
                    {
                        try
                        {
                            serve(socket);
                        }
                        catch (Exception)
                        {
                            // The client went away; the connection ends here.
                        }
                        socket.Close();
                    });
                }
            });
        }

        private static void StartThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        /// <summary>
        /// One value per dictionary object, by its dotted text ID, in the text form the client's
        /// value class reads (InitialValue); then the values the connect sequence and the
        /// session's descriptor bindings read, from the settings.
        /// </summary>
        private Dictionary<string, string> ReadInitialValues(string dictionaryXml)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            XElement dictionary = XDocument.Parse(dictionaryXml).Root;
            Dictionary<string, string> enumerations = dictionary.Descendants("Enumeration")
                .ToDictionary(e => (string)e.Attribute("TypeID"), e => (string)e.Element("Enumerator").Attribute("TextID"));
            XElement root = dictionary.Element("ObjectModel");
            AddValues(values, enumerations, root, (string)root.Attribute("TextID"));

            values["Sensor.Info.Device.ReleaseType"] = "RELEASE";
            values["Sensor.Info.ProtocolVersion"] = FirmwareProtocolVersion.ToString();
            values["Sensor.Components.Imager.FOV.MaxWidth"] = "752";
            values["Sensor.Components.Imager.FOV.MaxHeight"] = "480";
            values["Sensor.Info.Device.SensorName"] = Name;
            values["Sensor.Info.Device.Model"] = DeviceType;
            values["Sensor.Info.Device.SerialNumber"] = SerialNumber;
            values["Sensor.Info.Device.FirmwareVersion"] = SoftwareVersion;
            values["Sensor.Info.Device.SeriesID"] = SeriesID;
            values["Sensor.Info.Device.FamilyID"] = FamilyID;
            values["Sensor.Communications.Ethernet.IPAddress"] = Address.ToString();
            values["Sensor.Communications.Ethernet.MACAddress"] = MACAddress;
            values["Sensor.Communications.Ethernet.SubnetMask"] = SubNetMask;
            values["Sensor.Communications.Ethernet.Gateway"] = Gateway;
            return values;
        }

        private static void AddValues(Dictionary<string, string> values, Dictionary<string, string> enumerations, XElement node, string path)
        {
            foreach (XElement element in node.Elements())
            {
                string id = path + "." + (string)element.Attribute("TextID");
                if (element.Name == "Node")
                    AddValues(values, enumerations, element, id);
                else if (element.Name == "Object" || element.Name == "Method")
                    values[id] = InitialValue((string)element.Attribute("TypeID"), enumerations);
            }
        }

        /// <summary>
        /// A value of the type in its text form: an enumeration's first enumerator; empty for
        /// strings, files, byte arrays and aggregates; a DIO definition's seven fields, 0 each; an
        /// inspection directory with slots available and no entry; 0 for the rest.
        /// </summary>
        private static string InitialValue(string type, Dictionary<string, string> enumerations)
        {
            string enumerator;
            if (enumerations.TryGetValue(type, out enumerator))
                return enumerator;
            switch (type)
            {
                case "String":
                case "File":
                case "ByteArray":
                case "ROI2D":
                case "Integer32Range":
                    return "";
                case "DIO_Definition":
                    return "(0:0:0:0:0:0:0)";
                case "InspectionInfoList":
                    return "TRUE,";
                default:
                    return "0";
            }
        }
    }
}
