/*
 * Builds captured inspections and change sets byte by byte in the sensor's little-endian layout.
 * It checks that CapturedInspection and ChangeSet parse them and write into data values. Indexer
 * lays out a block indexer whose groups give each object's ID, offset and size inside one memory
 * block. Inspection places an input indexer and an output indexer behind a header that records
 * where each starts. Received and ReceivedChangeSet fill the receive buffers as a finished
 * transfer would, after which Parse runs before any Update call reads groups. Value makes an
 * Integer32Value whose object carries the given numeric ID, which is how entries find their
 * values.
 */
using System;
using System.IO;
using System.Text;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.Values;
using Xunit;

namespace BelveTor.Tests
{
    public class MemoryCoreTests
    {
        #region Builders (the sensor's layout, little-endian)

        /// <summary>
        /// Every entry points into memory block 7, the block the indexer writes last.
        /// </summary>
        const ushort BLOCK_ID = 7;

        // (flags, object ID, offset in the block's data, size)
        struct Entry
        {
            public ushort Flags; public uint ObjectID; public uint Offset; public uint Size;
            public Entry(uint objectID, uint offset, uint size, ushort flags = 0) { Flags = flags; ObjectID = objectID; Offset = offset; Size = size; }
        }

        // 36-byte standard block header: 24-byte prefix, version, size, unique ID, owner, array index, reserved.
        static void Standard(BinaryWriter w, ushort uniqueID = 0)
        {
            // 24 + 2 + 2 + 2 + 6 = 36 bytes, with the size field holding 36.
            w.Write(new byte[24]); w.Write((ushort)1); w.Write((ushort)36); w.Write(uniqueID); w.Write(new byte[6]);
        }

        static void Pair(BinaryWriter w, uint offset, uint size) { w.Write(offset); w.Write(size); }

        // Block indexer: header (1 block), instance map with one group per array (group i has
        // instance index i, lifetime 10 + i), then memory block 7 holding data.
        static void Indexer(BinaryWriter w, byte[] data, params Entry[][] groups)
        {
            // Header block: the 36-byte standard header, block count 1, a zero ushort and two
            // empty offset/size pairs, 56 bytes in all.
            Standard(w); w.Write((ushort)1); w.Write((ushort)0); Pair(w, 0, 0); Pair(w, 0, 0);
            // Instance map block: 36 + 4 + 8 = 48 bytes, which is the offset it records.
            Standard(w); w.Write((ushort)groups.Length); w.Write((ushort)0); Pair(w, 48, 0);
            for (int g = 0; g < groups.Length; g++)
            {
                Standard(w); w.Write((ushort)0); w.Write((ushort)g); w.Write((ushort)groups[g].Length); w.Write((ushort)(10 + g));
                // Each group header is 36 + 8 + 8 = 52 bytes. Each entry is 24 bytes: block ID,
                // flags, two zero ushorts, object ID, offset, size and a zero uint.
                Pair(w, 52, (uint)(24 * groups[g].Length));
                foreach (Entry e in groups[g])
                {
                    w.Write(BLOCK_ID); w.Write(e.Flags); w.Write((ushort)0); w.Write((ushort)0); w.Write(e.ObjectID);
                    Pair(w, e.Offset, e.Size); w.Write(0u);
                }
            }
            // The memory block's own header is 36 + 8 = 44 bytes and its data follows at once.
            // Entry offsets count from the start of that data.
            Standard(w, BLOCK_ID); Pair(w, 44, (uint)data.Length); w.Write(data);
        }

        // Captured inspection: header (frame 42, slot 3, name "Insp1", no calibration settings),
        // then the input and output indexers at the offsets the header gives.
        static byte[] Inspection(Action<BinaryWriter> inputs, Action<BinaryWriter> outputs, int outputsOffsetSlip = 0)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Frame 42 and slot 3 are what the first test reads back.
            Standard(w); w.Write(42u); w.Write((ushort)1); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)3);
            byte[] name = new byte[400];
            Encoding.ASCII.GetBytes("Insp1").CopyTo(name, 0);
            w.Write(name);
            w.Write(0xC0DEu); w.Write(5u); w.Write(6u); w.Write(0u); w.Write(new byte[2048]);
            // The info pairs start at 48 + 400 + 2064 = 2512. They are written as zeros and filled
            // in later, once both indexers' positions are known.
            long infoAt = ms.Position;
            Pair(w, 0, 0); Pair(w, 0, 0);
            long inputsAt = ms.Position; inputs(w);
            long outputsAt = ms.Position; outputs(w);
            long end = ms.Position;
            ms.Position = infoAt;
            Pair(w, (uint)inputsAt, (uint)(outputsAt - inputsAt));
            // outputsOffsetSlip shifts only the recorded outputs offset, not the bytes. A non-zero
            // value therefore makes the header disagree with the data.
            Pair(w, (uint)(outputsAt + outputsOffsetSlip), (uint)(end - outputsAt));
            return ms.ToArray();
        }

        static CapturedInspection Received(byte[] bytes)
        {
            var inspection = new CapturedInspection(1);
            // Prepare sizes the buffer first. Setting BytesReceived afterwards marks every byte as
            // received, as after a complete transfer.
            inspection.RXBuffer.Prepare(bytes.Length);
            Array.Copy(bytes, inspection.RXBuffer.Buffer, bytes.Length);
            inspection.RXBuffer.BytesReceived = bytes.Length;
            return inspection;
        }

        static Integer32Value Value(int numericID)
        {
            // The numeric ID is the key the indexer entries use. The ±1,000,000 range covers every
            // value written here.
            var dictionaryObject = new Integer32Object(AccessType.READ_WRITE, "Value" + numericID, numericID, numericID, new Integer32Range(-1000000, 1000000), 0);
            return new Integer32Value(false, dictionaryObject, 0, 0, new TransformSettings());
        }

        static byte[] Ints(params int[] values)
        {
            byte[] bytes = new byte[4 * values.Length];
            for (int i = 0; i < values.Length; i++) BitConverter.GetBytes(values[i]).CopyTo(bytes, 4 * i);
            return bytes;
        }

        #endregion

        [Fact]
        public void CapturedInspection_DecodesBytesAndUpdatesValuesAndImage()
        {
            byte[] image = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] outputData = new byte[12];
            // The output data holds the 8 image bytes at offset 0 and the int -17 at offset 8,
            // matching the two entries of output group 1.
            image.CopyTo(outputData, 0);
            BitConverter.GetBytes(-17).CopyTo(outputData, 8);
            byte[] bytes = Inspection(
                w => Indexer(w, Ints(1234), new[] { new Entry(22, 0, 4) }),
                w => Indexer(w, outputData, new Entry[0], new[] { new Entry(1026, 0, 8), new Entry(23, 8, 4) }));
            CapturedInspection inspection = Received(bytes);

            Assert.Equal(CapturedInspection.Result.OK, inspection.Parse());
            Assert.Equal(42u, inspection.FrameNumber);
            Assert.Equal((ushort)3, inspection.SlotNumber);
            Assert.Equal("Insp1", inspection.InspectionName);
            // The outputs' first group is empty, and the second holds the image and the result.
            Assert.Equal(2, inspection.OutputIndexer.GroupCount);

            Integer32Value input = Value(22), result = Value(23);
            // Group 0 carries lifetime 10 and group 1 lifetime 11, and the updated values take
            // these on.
            Assert.True(inspection.UpdateInputs(new DataValue[] { input }, 0));
            Assert.True(inspection.UpdateResults(new DataValue[] { result }, 1));
            Assert.Equal(1234, input.ActualValue);
            Assert.False(input.IsMissing);
            Assert.Equal(10, input.InstanceLifeTimeID);
            Assert.Equal(-17, result.ActualValue);
            Assert.Equal(11, result.InstanceLifeTimeID);

            // 1026 is the object ID given to the image entry.
            Assert.True(inspection.UpdateCapturedImageBuffers(1026));
            int imageAt = inspection.CapturedImageBuffer.ImageOffset;
            // The image buffer is the received buffer itself, located by ImageOffset, not a copy.
            Assert.Same(inspection.RXBuffer.Buffer, inspection.CapturedImageBuffer.RawBufferBytes);
            Assert.Equal(8, inspection.CapturedImageBuffer.ImageSizeBytes);
            byte[] attached = new byte[8];
            Array.Copy(inspection.CapturedImageBuffer.RawBufferBytes, imageAt, attached, 0, 8);
            Assert.Equal(image, attached);
        }

        [Fact]
        public void CapturedInspection_FallsBackToStaticGroupAndFlagsMissingValues()
        {
            byte[] bytes = Inspection(
                w => Indexer(w, Ints(5, 6), new[] { new Entry(30, 0, 4) }, new[] { new Entry(31, 4, 4) }, new[] { new Entry(32, 4, 400) }),
                w => Indexer(w, new byte[0], new Entry[0]));
            CapturedInspection inspection = Received(bytes);
            Assert.Equal(CapturedInspection.Result.OK, inspection.Parse());

            Integer32Value inStatic = Value(30), inTool = Value(31), absent = Value(99), outOfRange = Value(32);
            // With group 1 requested, 30 is still found in group 0, while 99 is in no group.
            inspection.UpdateInputs(new DataValue[] { inStatic, inTool, absent }, 1);
            inspection.UpdateInputs(new DataValue[] { outOfRange }, 2);

            Assert.Equal(5, inStatic.ActualValue);
            Assert.Equal(6, inTool.ActualValue);
            Assert.True(absent.IsMissing);
            Assert.True(outOfRange.IsMissing);   // payload runs past the received bytes
            Assert.Equal(0, outOfRange.ActualValue);
        }

        [Fact]
        public void CapturedInspection_ParseRejectsWrongStateAndOffsets()
        {
            // A fresh inspection has received nothing, so Parse reports WRONG_STATE.
            Assert.Equal(CapturedInspection.Result.WRONG_STATE, new CapturedInspection(1).Parse());

            // The outputs offset is recorded 4 bytes past where the outputs really start.
            byte[] bytes = Inspection(w => Indexer(w, Ints(1), new Entry[0]), w => Indexer(w, Ints(2), new Entry[0]), outputsOffsetSlip: 4);
            CapturedInspection inspection = Received(bytes);
            Assert.Equal(CapturedInspection.Result.WRONG_BYTES_OFFSET, inspection.Parse());
            // After a failed parse no group can be read, so the update reports false.
            Assert.False(inspection.UpdateInputs(new DataValue[] { Value(1) }, 0));
        }

        // Change set payload: synch header (type, slot, layout index, change set index, CRC, name)
        // then one block indexer.
        static ChangeSet ReceivedChangeSet(Action<BinaryWriter> indexer)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Type 12, slot 3, layout index 5 and change set index 8, then the CRC. The 400-byte
            // name follows.
            w.Write((ushort)12); w.Write((ushort)3); w.Write(5u); w.Write(8u); w.Write(0xC0DEu);
            byte[] name = new byte[400];
            Encoding.ASCII.GetBytes("Insp1").CopyTo(name, 0);
            w.Write(name);
            indexer(w);
            byte[] payload = ms.ToArray();

            var changeSet = new ChangeSet();
            // The export header carries the payload type and length, and StartReceive readies
            // RXBuffer before the payload is copied in.
            changeSet.StartReceive(new StandardExportHeader(1, 44, 1, StandardExportHeader.PAYLOAD_TYPE_INSP_INPUTS_CHANGE_SET, 0, 44, (uint)payload.Length));
            Array.Copy(payload, changeSet.RXBuffer, payload.Length);
            changeSet.ReceivedBytes = (uint)payload.Length;
            return changeSet;
        }

        [Fact]
        public void ChangeSet_DecodesAndAppliesToValues()
        {
            ChangeSet changeSet = ReceivedChangeSet(w => Indexer(w, Ints(300, 400), new[] { new Entry(40, 0, 4) }, new[] { new Entry(41, 4, 4) }));

            Assert.Equal(ChangeSet.Result.OK, changeSet.Parse());
            Assert.Equal(8u, changeSet.SynchHeader.ChangeSetIndex);
            Assert.Equal((ushort)3, changeSet.SynchHeader.SlotNumber);
            Assert.Equal("Insp1", changeSet.SynchHeader.InspectionName);

            Integer32Value global = Value(40), tool = Value(41), absent = Value(42);
            // Group 1 is requested: 40 comes from group 0, 41 from group 1 with lifetime 11, and
            // 42 has no entry.
            Assert.True(changeSet.UpdateDataValues(new DataValue[] { global, tool, absent }, 1));
            Assert.Equal(300, global.ActualValue);
            Assert.Equal(400, tool.ActualValue);
            Assert.Equal(11, tool.InstanceLifeTimeID);
            Assert.True(absent.IsMissing);
        }

        [Fact]
        public void ChangeSet_DisabledInstanceKeepsValueAndSparseUpdateLeavesOthers()
        {
            ushort disabled = InstanceEntry.INSTANCE_ENTRY_FLAG_00_RESULT_DISABLED;
            ChangeSet changeSet = ReceivedChangeSet(w => Indexer(w, Ints(300, 400), new Entry[0], new[] { new Entry(50, 0, 4, disabled), new Entry(51, 4, 4) }));
            // Parse on a change set that never started receiving reports WRONG_STATE.
            Assert.Equal(ChangeSet.Result.WRONG_STATE, new ChangeSet().Parse());
            Assert.Equal(ChangeSet.Result.OK, changeSet.Parse());

            Integer32Value off = Value(50), sparse = Value(51), untouched = Value(52);
            untouched.IsMissing = false;
            // Only values with entries are touched. 50 is flagged disabled and keeps 0 instead of
            // reading 300, 51 reads 400, and 52 keeps IsMissing false.
            changeSet.UpdateSparseData(new DataValue[] { off, sparse, untouched }, 1);

            Assert.True(off.IsResultDisabled);
            Assert.Equal(0, off.ActualValue);
            Assert.Equal(400, sparse.ActualValue);
            Assert.False(untouched.IsMissing);
        }

        // The sensor answers an inspection upload whose transform mode differs with type 66; the
        // maintenance port reports it as a warning, so the header must accept it like 60..65.
        [Theory]
        [InlineData(65, true)]
        [InlineData(66, true)]
        [InlineData(67, false)]
        public void ExportHeader_AcceptsTransformMismatchWarnings(int payloadType, bool accepted)
        {
            var ms = new MemoryStream();
            // The header is written and read back with a 44-byte size; only the payload type
            // varies between cases.
            new StandardExportHeader(1, 44, 1, (ushort)payloadType, 0, 44, 0).ToStream(new BinaryWriter(ms));
            ms.Position = 0;
            Assert.Equal(accepted, new StandardExportHeader().FromStream(new BinaryReader(ms), 44));
        }
    }
}
