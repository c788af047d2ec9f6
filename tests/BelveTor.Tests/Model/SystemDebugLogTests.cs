/*
 * Builds raw sensor log entries in memory, reads each into a LogEntry and turns it into a LogEvent
 * through a factory loaded with a small XML event table. The tests check how each data type is
 * formatted and how the table resolves caption, category, module and tool type. The serialization
 * tests export the events with a header and the table to a file, import them back and compare.
 * They also check that a file of another payload type is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BelveTor.Languages;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Model.SystemDebugLog;
using Xunit;

namespace BelveTor.Tests
{
    public class SystemDebugLogTests
    {
        // Event control table as the sensor serves it (XML resource data).
        const string EventTable =
            "<EventTable>" +
            "<Enumerations>" +
            "<Enumeration TypeID=\"Categories\"><Enumerator TextID=\"ERROR\" /><Enumerator TextID=\"DEBUG_INFO\" /></Enumeration>" +
            "<Enumeration TypeID=\"DataTypes\">" +
            "<Enumerator ID=\"1\" TextID=\"DATATYPE_INT32\" /><Enumerator ID=\"3\" TextID=\"DATATYPE_STRING\" />" +
            "<Enumerator ID=\"4\" TextID=\"DATATYPE_BOOL\" /><Enumerator ID=\"14\" TextID=\"DATATYPE_UINT32_PAIR\" />" +
            "<Enumerator ID=\"16\" TextID=\"DATATYPE_NODE_REFERENCE\" />" +
            "</Enumeration>" +
            "</Enumerations>" +
            "<Events><Event NumericID=\"100\" TextID=\"SYSLOG_SYSTEMEVENTS_02_02_02\" Category=\"ERROR\" /></Events>" +
            "<ModuleIds><Module TextID=\"Net\"><Scope TextID=\"Tcp\" NumericID=\"5\" /></Module></ModuleIds>" +
            "</EventTable>";

        // One 340-byte log entry in the sensor's layout.
        static byte[] Entry(uint index, uint eventID, ushort dataType, byte[] data, ushort vciID = 0, string toolName = null)
        {
            // The layout adds up to 340 bytes: 28 for index, boot, hours and the two time values,
            // 8 for event and module, 8 for the four short fields, 12 for the next group, 20
            // reserved, 200 of data and 64 of name.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // The time stamp 3000000, read at the 1000000 ticks per second passed to the factory
            // below, becomes the 3-second Timestamp asserted later.
            w.Write(index); w.Write(2u); w.Write(7u); w.Write(3000000UL); w.Write(0UL);   // index, boot, hours, time stamp, SNTP
            // Module 5 matches the table's Tcp scope under the Net module, which gives "Net.Tcp".
            w.Write(eventID); w.Write(5u);                                                  // event, module
            w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)3); // priority, source, profile, slot
            w.Write(42u); w.Write((ushort)0); w.Write((ushort)LogEntry.ToolTypes.SVCSENSOR); w.Write(dataType); w.Write(vciID);
            w.Write(new byte[8 + 12]);                                                      // units, reserved
            byte[] fixedData = new byte[200];
            // Data longer than 200 bytes would make CopyTo throw; shorter data is padded with
            // zeros.
            data.CopyTo(fixedData, 0);
            w.Write(fixedData);
            byte[] name = new byte[64];
            // The tool name is UTF-16 in a 64-byte field, so it holds at most 32 characters. A
            // null name leaves the field zero.
            if (toolName != null) Encoding.Unicode.GetBytes(toolName).CopyTo(name, 0);
            w.Write(name);
            return ms.ToArray();
        }

        static LogEntry Read(byte[] bytes)
        {
            var entry = new LogEntry();
            entry.FromStream(new BinaryReader(new MemoryStream(bytes)));
            return entry;
        }

        static LogEventFactory Factory()
        {
            return new LogEventFactory(new MemoryStream(Encoding.UTF8.GetBytes(EventTable)), null);
        }

        static List<LogEvent> Events(LogEventFactory factory)
        {
            // Five entries use event 100, the table's ERROR event, with data types 1, 3, 4, 14 and
            // 16. The fifth uses event 1, which the table does not list, and data type 0 with
            // ASCII text; it comes out as a debug log in the DEBUG_INFO category.
            return new List<LogEvent>
            {
                factory.CreateLogEvent(Read(Entry(1, 100, 1, BitConverter.GetBytes(-5), toolName: "Tool1")), 1000000),
                factory.CreateLogEvent(Read(Entry(2, 100, 3, Encoding.Unicode.GetBytes("Hello\0"))), 1000000),
                factory.CreateLogEvent(Read(Entry(3, 100, 4, new byte[] { 1, 0, 0 })), 1000000),
                factory.CreateLogEvent(Read(Entry(4, 100, 14, BitConverter.GetBytes(4000000000u).Concat(BitConverter.GetBytes(1u)).ToArray())), 1000000),
                factory.CreateLogEvent(Read(Entry(5, 1, 0, Encoding.ASCII.GetBytes("dbg\0"))), 1000000),
                factory.CreateLogEvent(Read(Entry(6, 100, 16, new uint[] { 5, 1, 9 }.SelectMany(BitConverter.GetBytes).ToArray())), 1000000),
            };
        }

        [Fact]
        public void Factory_FormatsEntriesOfDifferentDataTypes()
        {
            List<LogEvent> events = Events(Factory());

            // A 32-bit -5, the UTF-16 string up to its terminator, a true first byte shown as
            // "On", the pair of unsigned values and the ASCII debug text.
            Assert.Equal(new[] { "-5", "Hello", "On", "[4000000000, 1]", "dbg" }, events.Take(5).Select(e => e.Data));
            // A node reference shows its node id, not its type number.
            Assert.StartsWith("Node 5: ", events[5].Data);
            LogEvent first = events[0];
            Assert.Equal(TextKey.SYSLOG_SYSTEMEVENTS_02_02_02, first.CaptionTextKey);
            Assert.Equal(TextKey.SYSLOG_CATEGORIES_ERROR, first.CategoryTextKey);
            Assert.Equal(TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_SENSOR, first.ToolTypeTextKey);
            Assert.Equal("Net.Tcp", first.Module);
            Assert.Equal("Tool1", first.ToolName);
            Assert.Equal(3, first.SlotNumber);
            // 3000000 ticks at 1000000 per second is 3 seconds.
            Assert.Equal(TimeSpan.FromSeconds(3), first.Timestamp);
            Assert.True(events[4].IsDebugLog);
            Assert.Equal(TextKey.SYSLOG_CATEGORIES_DEBUG_INFO, events[4].CategoryTextKey);
        }

        [Fact]
        public void Factory_UnknownDataTypeGivesNoTextAndVciAddsItsLabel()
        {
            LogEventFactory factory = Factory();
            // Data type 99 is not in the table, so no text is produced. A nonzero VCI id puts the
            // localized VCI label and a space before the value.
            Assert.Null(factory.CreateLogEvent(Read(Entry(1, 100, 99, BitConverter.GetBytes(-5))), 1).Data);
            Assert.Equal(LocalizationConverter.ConvertTextKey(TextKey.VCI) + " -5",
                factory.CreateLogEvent(Read(Entry(1, 100, 1, BitConverter.GetBytes(-5), vciID: 7)), 1).Data);
        }

        [Fact]
        public void Serialization_ExportedLogImportsBack()
        {
            string path = Path.GetTempFileName();
            try
            {
                var header = new LogEventSerialization.Header
                {
                    SaveTime = new DateTime(2026, 1, 2, 3, 4, 5),
                    BootNumber = 2,
                    HourCount = 7,
                    UpTime = TimeSpan.FromMinutes(90),
                    ClockTicksPerSecond = 1000000,
                    SensorName = "Sensor1",
                    IPAddressText = "127.0.0.2",
                };
                List<LogEvent> events = Events(Factory());
                LogEventSerialization.Export(path, header, Encoding.UTF8.GetBytes(EventTable), events, "dictionary-1");
                byte[] exported = File.ReadAllBytes(path);
                // Exported again over a longer file, the file holds the same bytes and no more.
                File.WriteAllBytes(path, new byte[exported.Length + 1000]);
                LogEventSerialization.Export(path, header, Encoding.UTF8.GetBytes(EventTable), events, "dictionary-1");
                Assert.Equal(exported, File.ReadAllBytes(path));

                string dictionaryID = null;
                // Import passes the stored dictionary id to the callback. The callback returns
                // null here, and the imported events still match the exported ones by their text.
                LogEventSerialization.Import(path, id => { dictionaryID = id; return null; }, out List<LogEvent> imported, out LogEventSerialization.Header importedHeader);

                Assert.Equal("dictionary-1", dictionaryID);
                // The header records the 340-byte entry size used by Entry.
                Assert.Equal(340, importedHeader.EntrySize);
                Assert.Equal("Sensor1", importedHeader.SensorName);
                Assert.Equal(TimeSpan.FromMinutes(90), importedHeader.UpTime);
                Assert.Equal("127.0.0.2", importedHeader.IPAddressText);
                Assert.Equal(events.Select(e => e.ToString()), imported.Select(e => e.ToString()));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Serialization_ImportRejectsOtherPayloadType()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var writer = new BinaryWriter(File.OpenWrite(path)))
                {
                    // A valid header with a different payload type makes Import throw
                    // InvalidDataException instead of reading on.
                    new TOCDataSet(PayloadType.NEXTGEN_INSPECTION_LOG, 1).Write(writer);
                }
                Assert.Throws<InvalidDataException>(() =>
                    LogEventSerialization.Import(path, id => null, out List<LogEvent> events, out LogEventSerialization.Header header));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
