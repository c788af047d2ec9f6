/*
 * Builds a data-export channel map in the sensor's binary layout and publishes it into a
 * ByteArrayValue the way the session would. It then checks what DataExportMap reads, finds and
 * writes back. Publish frames the blob with its length and optional limits, injects it into the
 * value and hands the value's pending bytes to FromStream, so each test goes value first, map
 * second. The filter value passed to the map decides whether lookups can match at all. The class
 * shares CloseInterruptManager.ConnectionInstance with the other class in the CloseInterrupt
 * collection, and xUnit does not run tests of one collection in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BelveTor.Languages;
using BelveTor.Model.CloseInterrupt;
using BelveTor.Model.DataExport;
using BelveTor.Model.Dictionary;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.Values;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The data-export channel map is read from its ByteArrayValue, tools and inspections are
    /// found in it, unsaved changes hold a connection close, and the map is written back and pushed
    /// to its value.
    /// </summary>
    [Collection("CloseInterrupt")]
    public class DataExportMapTests
    {
        private const int HeaderSize = 1500;
        /// <summary>
        /// One entry as MapBytes writes it is a 4-byte scope type, a 2-byte number and a 32-byte
        /// name, so 4 + 2 + 32 = 38.
        /// </summary>
        private const int EntrySize = 38;

        /// <summary>
        /// Writes one 600-byte section descriptor. It holds four uints (16 bytes), 576 bytes of
        /// guidelines, then the entries' offset and their byte length (8 bytes). With two entries,
        /// the length written is 2 × 38 = 76.
        /// </summary>
        private static void WriteSection(BinaryWriter w, int entries, int offset)
        {
            w.Write(64u);                          // maximum storage locations
            w.Write((uint)EntrySize);
            w.Write((uint)entries);
            w.Write(0u);                           // sections
            w.Write(new byte[24 * 24]);            // section guidelines
            w.Write((uint)offset);
            w.Write((uint)(entries * EntrySize));
        }

        /// <summary>A data-export channel definition map as the sensor sends it.</summary>
        private static byte[] MapBytes(params Tuple<ChannelDataScopeType, ushort, string>[] entries)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(new byte[32]);
            w.Write((ushort)1);
            w.Write((ushort)HeaderSize);
            w.Write((ushort)ChannelFamily.DATA_EXPORT_ASCII);
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((ushort)0);
            // Both sections point at the end of the header, but only the second lists entries, so
            // the entries sit right after byte 1500.
            WriteSection(w, 0, HeaderSize);
            WriteSection(w, entries.Length, HeaderSize);
            w.Write(new byte[256]);
            Assert.Equal(HeaderSize, stream.Length);
            foreach (var entry in entries)
            {
                w.Write((int)entry.Item1);
                w.Write(entry.Item2);
                byte[] name = Encoding.ASCII.GetBytes(entry.Item3);
                // Names are padded with zeros, or cut, to exactly 32 bytes so every entry keeps
                // its 38-byte size.
                Array.Resize(ref name, 32);
                w.Write(name);
            }
            return stream.ToArray();
        }

        private static ByteArrayValue MapValue()
        {
            return new ByteArrayValue(false, new ByteArrayObject(AccessType.READ_WRITE, "Sensor.Communications.DataExportMap.Map", 301, 0), 0, 0, null);
        }

        private static EnumerationValue FilterValue(string filter)
        {
            var set = new EnumerationSet("DataExportFilter", 1, new Dictionary<int, string> { { 0, "Disabled" }, { 1, "Enabled" } });
            var value = new EnumerationValue(false, new EnumerationObject(AccessType.READ_WRITE, "Sensor.Communications.Channels.DataExport.ExportFilter", 302, 0, set), 0, 0, null);
            // The enumeration value is set from the filter's ASCII text, one of the two names its
            // set holds.
            value.InjectValueFromStream(new BinaryReader(new MemoryStream(Encoding.ASCII.GetBytes(filter))), filter.Length, false);
            return value;
        }

        /// <summary>The sensor publishes the map; the session hands the value's bytes to the map.</summary>
        private static bool Publish(DataExportMap map, ByteArrayValue value, byte[] blob, ByteArrayValue.Rules? rules = null)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // The value's wire form is a uint length followed by the bytes. The six limit fields,
            // when given, follow the blob.
            w.Write((uint)blob.Length);
            w.Write(blob);
            if (rules.HasValue)
            {
                // HasLimits makes the value read the limit fields after the blob. The
                // refused-entries test depends on this to hand the map its maximum.
                value.HasLimits = true;
                w.Write(rules.Value.Size);
                w.Write(rules.Value.Version);
                w.Write(rules.Value.MinListCount);
                w.Write(rules.Value.MaxListCount);
                w.Write(rules.Value.MinCharacterCount);
                w.Write(rules.Value.MaxCharacterCount);
            }
            stream.Position = 0;
            // Injection must succeed. The map then parses the value's pending bytes, not the blob
            // directly.
            Assert.True(value.InjectValueFromStream(new BinaryReader(stream), (int)stream.Length, true));
            return map.FromStream(new MemoryStream(value.PendingValue.ToArray()));
        }

        private static readonly byte[] TwoEntries = MapBytes(
            Tuple.Create(ChannelDataScopeType.CHANNEL_DATA_SCOPE_TOOL_LEVEL, (ushort)1, "Blob1"),
            Tuple.Create(ChannelDataScopeType.CHANNEL_DATA_SCOPE_INSPECTION_LEVEL, (ushort)2, "Edge1"));

        [Fact]
        public void MapIsReadSearchedHeldOnCloseAndPushedBack()
        {
            ByteArrayValue value = MapValue();
            var map = new DataExportMap(value, FilterValue("Enabled"));

            Assert.True(Publish(map, value, TwoEntries));

            Assert.Equal(2, map.ChannelEntrylist.Count);
            Assert.True(map.IsToolNameFoundInMap("Blob1"));
            // Inspection-level entries are not matched by tool name, but by slot number.
            Assert.False(map.IsToolNameFoundInMap("Edge1"));
            // Slot 2 belongs to the inspection-level entry, and slot 3 has no entry at all.
            Assert.True(map.IsInspectionFoundInMap(2));
            Assert.False(map.IsInspectionFoundInMap(3));
            // RoundTripTest leaves the entry list as it was, as the next line checks.
            Assert.True(map.RoundTripTest());
            Assert.Equal(2, map.ChannelEntrylist.Count);

            // A local edit holds a connection close with a warning that lets the user continue.
            map.IsMapChanged = true;
            // Single requires the map to have added exactly one warning with this key.
            CloseWarning warning = CloseInterruptManager.ConnectionInstance.QueryWarnings()
                .Single(w => w.Message == TextKey.DATAEXPORT_MAP_CONFIGURATION_CHANGED);
            Assert.True(warning.AllowContinue);

            // Written back, the map is the same bytes, pushed to the value for the sensor.
            Assert.True(map.ToSensor(map.ChannelEntrylist));
            Assert.False(map.IsMapChanged);
            Assert.DoesNotContain(CloseInterruptManager.ConnectionInstance.QueryWarnings(), w => w.Message == TextKey.DATAEXPORT_MAP_CONFIGURATION_CHANGED);
            // The bytes pushed equal the published blob, so an unedited list writes back
            // unchanged.
            Assert.Equal(TwoEntries, value.PendingValue.ToArray());
            Assert.Equal(DataValueState.WRITE_PENDING, value.DataValueState);
            // The send counts as incomplete while the value is still WRITE_PENDING.
            Assert.False(map.IsSendRequestCompleted);

            // Only when the value's write to the server finishes does the map report the send as
            // completed.
            value.CompleteClientWriteToServer(DataValueState.WRITE_FINISHED);
            Assert.True(map.IsSendRequestCompleted);
        }

        [Fact]
        public void DisabledExportFindsNothing()
        {
            ByteArrayValue value = MapValue();
            var map = new DataExportMap(value, FilterValue("Disabled"));

            Assert.True(Publish(map, value, TwoEntries));

            // With export disabled the entries are still read; only the lookups find nothing.
            Assert.Equal(2, map.ChannelEntrylist.Count);
            Assert.False(map.IsToolNameFoundInMap("Blob1"));
            Assert.False(map.IsInspectionFoundInMap(2));
        }

        [Fact]
        public void MoreEntriesThanTheValueAllowsAreRefused()
        {
            ByteArrayValue value = MapValue();
            // The same bytes published again come with new limits, which are still read.
            Publish(new DataExportMap(value, FilterValue("Enabled")), value, TwoEntries, new ByteArrayValue.Rules(20, 1, 0, 64, 0, uint.MaxValue));
            var map = new DataExportMap(value, FilterValue("Enabled"));

            // MaxListCount is 1 here against two entries, so FromStream returns false.
            Assert.False(Publish(map, value, TwoEntries, new ByteArrayValue.Rules(20, 1, 0, 1, 0, uint.MaxValue)));

            // The limit from the value is kept although the map is refused, and no entries are
            // loaded.
            Assert.Equal(1u, map.MaxNumberDataExportEntries);
            Assert.Empty(map.ChannelEntrylist);
        }
    }
}
