// Stand-in for the sensor's publishing channels of a VE session (TCP 38513-38518): each frame is a
// standard export header (44 bytes) and its payload, in the layouts the client decodes, built from
// the stand-in's state. The client answers live inspections with release-frame import headers.
//   38513 system debug log: log header (200), log entries (210), idle (220), log cleared (230)
//   38514 live device status: a status block (25) every 200 ms
//   38515 inspection logs: the logged inspections (20, instance counting down to 0), or aborted (21)
//   38516 change sets: a device settings change set (10) for each value the stand-in changes
//   38517 background teach / preview: a captured inspection (2) per background command, or an
//         abort notice (50, 51, 52)
//   38518 live inspections: a captured inspection (2) per trigger
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

using BelveTor.Model.Common;
using BelveTor.Model.MemoryCore;
using BelveTor.Services;

namespace BelveTor.Stubs
{
    public partial class SensorStub
    {
        /// <summary>The value that holds the debug log's event table (served as a file).</summary>
        public static readonly string LOG_EVENT_TABLE_ID = "Sensor.Info.LogEventTable";

        /// <summary>
        /// The event table the debug log entries are decoded with: categories, data types and the
        /// events the stand-in logs.
        /// </summary>
        public static readonly string LOG_EVENT_TABLE =
            "<EventTable>" +
            "<Enumerations>" +
            "<Enumeration TypeID=\"Categories\"><Enumerator TextID=\"ERROR\" /><Enumerator TextID=\"DEBUG_INFO\" /></Enumeration>" +
            "<Enumeration TypeID=\"DataTypes\"><Enumerator ID=\"1\" TextID=\"DATATYPE_INT32\" /><Enumerator ID=\"3\" TextID=\"DATATYPE_STRING\" /></Enumeration>" +
            "</Enumerations>" +
            "<Events><Event NumericID=\"100\" TextID=\"SYSLOG_SYSTEMEVENTS_02_02_02\" Category=\"ERROR\" /></Events>" +
            "<ModuleIds><Module TextID=\"System\"><Scope TextID=\"Session\" NumericID=\"5\" /></Module></ModuleIds>" +
            "</EventTable>";

        private const ushort BLOCK_ID = 7;
        private const ulong CLOCK_TICKS_PER_SECOND = 1000000;
        private const int STATUS_INTERVAL_MSEC = 200;

        private readonly Dictionary<int, List<Socket>> _CaptureClients = new Dictionary<int, List<Socket>>();
        private Dictionary<string, XElement> _Objects;

        #region Capture state

        /// <summary>The frame number of the last inspection made.</summary>
        public uint FrameNumber;

        /// <summary>Pass/fail status of the inspections made (1 pass, 0 fail).</summary>
        public ushort PassFailStatus = 1;

        /// <summary>The active inspection slot and its name.</summary>
        public ushort ActiveSlot = 1;
        public string InspectionName = "Inspection1";

        /// <summary>Counts the change sets sent.</summary>
        public uint ChangeSetIndex;

        /// <summary>Totals reported by the live device status.</summary>
        public uint TotalPassed;
        public uint TotalFailed;

        /// <summary>The kick-off request reported by the live device status (0: none).</summary>
        public ushort KickoffRequest;

        /// <summary>How many inspections the inspection log holds for a publish.</summary>
        public int InspectionLogCount = 3;

        /// <summary>The frames the client released on the live inspection channel, in order.</summary>
        public readonly List<uint> ReleasedFrames = new List<uint>();

        /// <summary>The debug log: one text per entry.</summary>
        public readonly List<string> DebugLog = new List<string> { "Sensor started", "Session opened" };

        #endregion

        /// <summary>
        /// Listens on the capture channels and the remote screen channel; the debug log's event
        /// table becomes a value the command channel serves.
        /// </summary>
        private void StartCapturePorts()
        {
            StartCapturePortsValues();
            foreach (int port in HELD_PORTS)
            {
                Listen(port, socket => ServeCapture(port, socket));
            }
            Listen(StubScreenPort.PORT, socket => new StubScreenPort(this).Serve(socket));
        }

        /// <summary>The values only the capture channels use.</summary>
        private void StartCapturePortsValues()
        {
            lock (Values)
                Values[LOG_EVENT_TABLE_ID] = LOG_EVENT_TABLE;
        }

        /// <summary>
        /// Sends what a channel starts with, then keeps it, reading the client's import headers
        /// (release-frame requests) until it closes the channel.
        /// </summary>
        private void ServeCapture(int port, Socket socket)
        {
            lock (_CaptureClients)
            {
                if (!_CaptureClients.ContainsKey(port))
                    _CaptureClients[port] = new List<Socket>();
                _CaptureClients[port].Add(socket);
            }
            try
            {
                if (port == ServicePortAssignments.SystemLogChannel)
                {
                    Send(socket, SystemLogHeader());
                    Send(socket, SystemLogEntries());
                }
                else if (port == ServicePortAssignments.LiveInspectionChannel)
                {
                    Send(socket, ExportFrame(StandardExportHeader.PAYLOAD_TYPE_CAPTURED_INSPECTION, NextFrame(), CapturedInspectionPayload(FrameNumber)));
                }
                else if (port == ServicePortAssignments.LiveDeviceStatusChannel)
                {
                    while (_IsRunning)
                    {
                        Send(socket, ExportFrame(StandardExportHeader.PAYLOAD_TYPE_PUBLISH_DEVICE_STATUS, 0, DeviceStatusBlock()));
                        Thread.Sleep(STATUS_INTERVAL_MSEC);
                    }
                    return;
                }

                byte[] header;
                while ((header = ReadExactly(socket, StandardImportHeader.HEADER_SIZE_BYTES)) != null)
                {
                    if (BitConverter.ToUInt16(header, 30) == StandardImportHeader.IMPORT_HEADER_RELEASE_EXPORTED_FRAME)
                    {
                        lock (ReleasedFrames)
                            ReleasedFrames.Add(BitConverter.ToUInt32(header, 40));
                    }
                }
            }
            finally
            {
                lock (_CaptureClients)
                    _CaptureClients[port].Remove(socket);
            }
        }

        #region What the stand-in does (called by its command channel and by tests)

        /// <summary>How many clients have that capture channel open.</summary>
        public int CaptureClientCount(int port)
        {
            lock (_CaptureClients)
                return _CaptureClients.ContainsKey(port) ? _CaptureClients[port].Count : 0;
        }

        /// <summary>
        /// Makes the next live inspection, counting it as passed or failed, and publishes it (a
        /// trigger).
        /// </summary>
        public void Trigger()
        {
            lock (_CaptureClients)
            {
                if (PassFailStatus != 0)
                    TotalPassed++;
                else
                    TotalFailed++;
                SetValue("Sensor.Inspection.Results.PassCount", TotalPassed.ToString());
                SetValue("Sensor.Inspection.Results.FailCount", TotalFailed.ToString());
                uint frame = NextFrame();
                Publish(ServicePortAssignments.LiveInspectionChannel, ExportFrame(StandardExportHeader.PAYLOAD_TYPE_CAPTURED_INSPECTION, frame, CapturedInspectionPayload(frame)));
            }
        }

        /// <summary>
        /// Inspects the given frame again in the background (teach or preview) and publishes it.
        /// </summary>
        public void InspectInBackground(uint frame)
        {
            Publish(ServicePortAssignments.BackgroundInspectionChannel, ExportFrame(StandardExportHeader.PAYLOAD_TYPE_CAPTURED_INSPECTION, frame, CapturedInspectionPayload(frame)));
        }

        /// <summary>Tells the client a background preview (50), teach (51) or both (52) stopped.</summary>
        public void AbortBackground(ushort payloadType)
        {
            Publish(ServicePortAssignments.BackgroundInspectionChannel, ExportFrame(payloadType, 0));
        }

        /// <summary>Publishes the inspection log: its entries, the instance counting down to 0.</summary>
        public void PublishInspectionLogs()
        {
            for (int left = InspectionLogCount - 1; left >= 0; left--)
            {
                uint frame = (uint)(FrameNumber > left ? FrameNumber - left : 1);
                Publish(ServicePortAssignments.InspectionLogChannel, ExportFrame(StandardExportHeader.PAYLOAD_TYPE_PUBLISH_LOG_INSTANCE, (uint)left, CapturedInspectionPayload(frame)));
            }
        }

        /// <summary>Stops a publish of the inspection log.</summary>
        public void AbortInspectionLogs()
        {
            Publish(ServicePortAssignments.InspectionLogChannel, ExportFrame(StandardExportHeader.PAYLOAD_TYPE_PUBLISH_LOG_ABORTED, 0));
        }

        /// <summary>Adds an entry to the debug log and publishes it.</summary>
        public void AddDebugLogEntry(string text)
        {
            lock (DebugLog)
                DebugLog.Add(text);
            Publish(ServicePortAssignments.SystemLogChannel, ExportFrame((ushort)StandardExportHeader.PAYLOAD_TYPE_DEBUG_LOG_ENTRIES, 0,
                LogEntry((uint)DebugLog.Count, text)));
        }

        /// <summary>Empties the debug log and tells the client.</summary>
        public void ClearDebugLog()
        {
            lock (DebugLog)
                DebugLog.Clear();
            Publish(ServicePortAssignments.SystemLogChannel, ExportFrame((ushort)StandardExportHeader.PAYLOAD_TYPE_DEBUG_LOG_RESET, 0));
        }

        /// <summary>
        /// Changes a value on the stand-in (as the sensor's own display would) and sends the
        /// client a device settings change set holding it, marked with the sequence number of the
        /// client's write it answers (0: none).
        /// </summary>
        public void ChangeValue(string id, string value, uint sequenceNumber = 0)
        {
            lock (Values)
            {
                if (!Values.ContainsKey(id))
                    throw new ArgumentException("unknown ID " + id);
                Values[id] = value;
            }
            byte[] payload = ChangeSetPayload(id);
            Publish(ServicePortAssignments.ChangeSetSynchChannel, ExportFrame(StandardExportHeader.PAYLOAD_TYPE_DS_CHANGE_SET, sequenceNumber, payload));
        }

        #endregion

        #region Payloads

        private uint NextFrame()
        {
            return ++FrameNumber;
        }

        /// <summary>A captured inspection of one frame: inputs and results taken from the values.</summary>
        private byte[] CapturedInspectionPayload(uint frame)
        {
            return Build(w =>
            {
                BlockHeader(w, HeaderPrefixes.HEADER_PREFIX_CAPTURED_INSPECTION, 0);
                w.Write(frame);
                w.Write(PassFailStatus);
                w.Write((ushort)0);   // teach status
                w.Write((ushort)0);   // reserved
                w.Write(ActiveSlot);
                w.Write(FixedText(InspectionName, (int)CapturedInspectionHeader.MAX_INSPECTION_TEXT_ID_LENGTH));
                w.Write(0u);          // CRC
                w.Write(ChangeSetIndex);
                w.Write(0u);          // layout index
                w.Write(0u);          // no calibration settings
                w.Write(new byte[CapturedInspectionHeader.TRANSFORM_SETTINGS_MAXIMUM_SIZE]);
                long infoAt = w.BaseStream.Position;
                new PayloadInfoHeader().ToStream(w);
                new PayloadInfoHeader().ToStream(w);
                long inputsAt = w.BaseStream.Position;
                BlockIndexer(w, ValueIDs("Sensor.Components."));
                long outputsAt = w.BaseStream.Position;
                BlockIndexer(w, ValueIDs("Sensor.Inspection.Results."));
                long end = w.BaseStream.Position;
                w.BaseStream.Position = infoAt;
                new PayloadInfoHeader((uint)inputsAt, (uint)(outputsAt - inputsAt)).ToStream(w);
                new PayloadInfoHeader((uint)outputsAt, (uint)(end - outputsAt)).ToStream(w);
                w.BaseStream.Position = end;
            });
        }

        /// <summary>A device settings change set holding one value.</summary>
        private byte[] ChangeSetPayload(string id)
        {
            return Build(w =>
            {
                w.Write(StandardExportHeader.PAYLOAD_TYPE_DS_CHANGE_SET);
                w.Write(ActiveSlot);
                w.Write(0u);                  // layout index
                w.Write(++ChangeSetIndex);
                w.Write(0u);                  // CRC
                w.Write(FixedText(InspectionName, (int)ChangeSetSynchHeader.MAX_INSPECTION_TEXT_ID_LENGTH));
                BlockIndexer(w, new[] { id });
            });
        }

        /// <summary>
        /// A block indexer with one memory block: the static instance group (0) holds the given
        /// values, group 1 (the first tool) is empty.
        /// </summary>
        private void BlockIndexer(BinaryWriter w, IEnumerable<string> ids)
        {
            List<KeyValuePair<uint, byte[]>> entries = ids.Select(id => new KeyValuePair<uint, byte[]>(NumericID(id), ValueBytes(id))).ToList();
            byte[] data = entries.SelectMany(e => e.Value).ToArray();

            BlockHeader(w, HeaderPrefixes.HEADER_PREFIX_BLOCK_INDEXER, 0);
            w.Write((ushort)1);                                   // memory blocks
            w.Write((ushort)0);
            new PayloadInfoHeader().ToStream(w);
            new PayloadInfoHeader().ToStream(w);

            BlockHeader(w, HeaderPrefixes.HEADER_PREFIX_INSTANCE_MAP, 0);
            w.Write((ushort)2);                                   // instance groups
            w.Write((ushort)0);
            new PayloadInfoHeader(48, 0).ToStream(w);
            for (ushort group = 0; group < 2; group++)
            {
                List<KeyValuePair<uint, byte[]>> members = group == 0 ? entries : new List<KeyValuePair<uint, byte[]>>();
                BlockHeader(w, HeaderPrefixes.HEADER_PREFIX_INSTANCE_MAP_GROUP, 0);
                w.Write((ushort)0);
                w.Write(group);                                   // instance index
                w.Write((ushort)members.Count);
                w.Write((ushort)(10 + group));                    // instance lifetime
                new PayloadInfoHeader(52, (uint)(24 * members.Count)).ToStream(w);
                uint offset = 0;
                foreach (KeyValuePair<uint, byte[]> member in members)
                {
                    w.Write(BLOCK_ID);
                    w.Write((ushort)0);                           // flags
                    w.Write((ushort)0);
                    w.Write((ushort)0);
                    w.Write(member.Key);
                    new PayloadInfoHeader(offset, (uint)member.Value.Length).ToStream(w);
                    w.Write(0u);
                    offset += (uint)member.Value.Length;
                }
            }

            BlockHeader(w, HeaderPrefixes.HEADER_PREFIX_MEMORY_BLOCK_LARGE, BLOCK_ID);
            new PayloadInfoHeader(44, (uint)data.Length).ToStream(w);
            w.Write(data);
        }

        /// <summary>The 36-byte standard block header: prefix, version, size, unique ID, reserved.</summary>
        private static void BlockHeader(BinaryWriter w, string prefix, ushort uniqueID)
        {
            w.Write(FixedText(prefix, (int)StandardBlockHeader.STANDARD_BLOCK_HEADER_MAX_PREFIX_LENGTH));
            w.Write((ushort)1);
            w.Write((ushort)36);
            w.Write(uniqueID);
            w.Write(new byte[6]);
        }

        private byte[] SystemLogHeader()
        {
            return ExportFrame((ushort)StandardExportHeader.PAYLOAD_TYPE_DEBUG_LOG_HEADER, 0, Build(w =>
            {
                w.Write(CLOCK_TICKS_PER_SECOND);
                w.Write((uint)BelveTor.Model.MemoryCore.LogEntry.SIZE_BYTES);
            }));
        }

        private byte[] SystemLogEntries()
        {
            string[] texts;
            lock (DebugLog)
                texts = DebugLog.ToArray();
            byte[] entries = texts.SelectMany((text, index) => LogEntry((uint)index + 1, text)).ToArray();
            return ExportFrame((ushort)StandardExportHeader.PAYLOAD_TYPE_DEBUG_LOG_ENTRIES, 0, entries);
        }

        /// <summary>One 340-byte log entry of event 100 with its text as data (UTF-16).</summary>
        private byte[] LogEntry(uint index, string text)
        {
            return Build(w =>
            {
                w.Write(index);
                w.Write(1u);                                      // boot number
                w.Write(2u);                                      // hour counter
                w.Write(index * CLOCK_TICKS_PER_SECOND);          // time stamp
                w.Write(0UL);                                     // SNTP
                w.Write(100u);                                    // event
                w.Write(5u);                                      // module
                w.Write((ushort)0);
                w.Write((ushort)0);
                w.Write((ushort)0);
                w.Write(ActiveSlot);
                w.Write(FrameNumber);
                w.Write((ushort)0);                               // instance index
                w.Write(LogEntry_ToolTypeSensor);
                w.Write((ushort)3);                               // string data
                w.Write((ushort)0);                               // VCI ID
                w.Write(new byte[8 + 12]);                        // units, reserved
                byte[] data = new byte[200];
                Encoding.Unicode.GetBytes(text.Length > 99 ? text.Substring(0, 99) : text).CopyTo(data, 0);
                w.Write(data);
                w.Write(new byte[64]);                            // tool name
            });
        }

        private static readonly ushort LogEntry_ToolTypeSensor = (ushort)BelveTor.Model.MemoryCore.LogEntry.ToolTypes.SVCSENSOR;

        /// <summary>The 872-byte live device status block (version 5).</summary>
        private byte[] DeviceStatusBlock()
        {
            return Build(w =>
            {
                w.Write((ushort)5);
                w.Write((ushort)DeviceStatus.STRUCTURE_SIZE_BYTES_VERSION_4);
                w.Write(TotalPassed);
                w.Write(TotalFailed);
                w.Write(0u);                                      // missed
                w.Write(0u);                                      // logs
                w.Write(0u);                                      // inspection directory changes
                w.Write((ushort)1);                               // ready
                w.Write(new byte[10]);                            // error, online, trigger, pending, IOs
                w.Write(new byte[32 + 4 + 2 + 30 + 2 + 30 + 4 + 24 + 36 + 8]);
                w.Write(new byte[6]);                             // teach, changes, inspection
                w.Write(KickoffRequest);
                w.Write(0u);
                w.Write(FrameNumber);                             // active frame
                w.Write(10.0f);                                   // inspections per second
                w.Write((uint)ActiveSlot);
                w.Write(0u);                                      // active inspection CRC
                w.Write(new byte[12 + 12 + 8 + 52 + 4]);
                w.Write(0u);                                      // calibration state
                w.Write(0u);
                w.Write(new byte[4 + 500]);                       // trend
                w.Write(new byte[16 + 16]);
                w.Write(2u);                                      // hour count
            });
        }

        /// <summary>A standard export header (44 bytes) followed by its payload, if any.</summary>
        internal static byte[] ExportFrame(ushort payloadType, uint payloadInstance, byte[] payload = null)
        {
            payload = payload ?? new byte[0];
            StandardExportHeader header = new StandardExportHeader(1, (ushort)StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES, 1,
                                                                   payloadType, payloadInstance, 0, (uint)payload.Length);
            Encoding.ASCII.GetBytes(HeaderPrefixes.HEADER_PREFIX_STANDARD_EXPORT).CopyTo(header.Prefix, 0);
            return Build(w =>
            {
                header.ToStream(w);
                w.Write(payload);
            });
        }

        #endregion

        #region Values as device bytes

        /// <summary>The dictionary's objects by dotted text ID.</summary>
        private Dictionary<string, XElement> Objects
        {
            get
            {
                if (_Objects == null)
                {
                    Dictionary<string, XElement> objects = new Dictionary<string, XElement>();
                    XElement root = XDocument.Parse(DictionaryXml).Root.Element("ObjectModel");
                    AddObjects(objects, root, (string)root.Attribute("TextID"));
                    _Objects = objects;
                }
                return _Objects;
            }
        }

        private static void AddObjects(Dictionary<string, XElement> objects, XElement node, string path)
        {
            foreach (XElement element in node.Elements())
            {
                string id = path + "." + (string)element.Attribute("TextID");
                if (element.Name == "Node")
                    AddObjects(objects, element, id);
                else if (element.Name == "Object")
                    objects[id] = element;
            }
        }

        /// <summary>The objects under a node whose values go out as numbers.</summary>
        private IEnumerable<string> ValueIDs(string prefix)
        {
            return Objects.Where(o => o.Key.StartsWith(prefix) && ValueBytes(o.Key) != null).Select(o => o.Key).ToList();
        }

        private uint NumericID(string id)
        {
            return uint.Parse((string)Objects[id].Attribute("NumericID"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as the device stores it: 4 bytes for numbers, flags and enumerations; null
        /// for other types.
        /// </summary>
        private byte[] ValueBytes(string id)
        {
            string text;
            lock (Values)
                text = Values[id];
            string type = (string)Objects[id].Attribute("TypeID");
            switch (type)
            {
                case "Float":
                    return BitConverter.GetBytes(float.Parse(text, CultureInfo.InvariantCulture));
                case "Integer32":
                    return BitConverter.GetBytes(int.Parse(text, CultureInfo.InvariantCulture));
                case "Boolean":
                    return BitConverter.GetBytes(text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) ? 1 : 0);
                case "Uint32":
                    return BitConverter.GetBytes(uint.Parse(text, CultureInfo.InvariantCulture));
                default:
                    return null;
            }
        }

        #endregion

        #region Sending and receiving

        /// <summary>Sends a frame to every client of that channel.</summary>
        private void Publish(int port, byte[] frame)
        {
            List<Socket> clients;
            lock (_CaptureClients)
            {
                if (!_CaptureClients.TryGetValue(port, out clients))
                    return;
                clients = clients.ToList();
            }
            foreach (Socket socket in clients)
            {
                try
                {
                    Send(socket, frame);
                }
                catch (Exception)
                {
                    // That client went away; its channel ends on its own thread.
                }
            }
        }

        private static void Send(Socket socket, byte[] bytes)
        {
            lock (socket)
                socket.Send(bytes);
        }

        /// <summary>Reads count bytes; null when the client closed the channel first.</summary>
        internal static byte[] ReadExactly(Socket socket, int count)
        {
            byte[] bytes = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = socket.Receive(bytes, read, count - read, SocketFlags.None);
                if (n <= 0)
                    return null;
                read += n;
            }
            return bytes;
        }

        private static byte[] Build(Action<BinaryWriter> write)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    write(writer);
                    writer.Flush();
                    return ms.ToArray();
                }
            }
        }

        /// <summary>Text in a zero-filled field of fixed length, one byte per character.</summary>
        private static byte[] FixedText(string text, int length)
        {
            byte[] bytes = new byte[length];
            Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, length - 1), bytes, 0);
            return bytes;
        }

        #endregion
    }
}
