/*
 * Runs the value classes end to end without a device. Small helpers build the byte blocks a sensor
 * would publish, hand them to a value through CompleteServerPublish, get a value's write text
 * through OnGetValueToStream and feed text replies through CompleteClientReadFromServer. MakeSet
 * puts the given dictionary objects under one root node so a DataValueSet creates their values,
 * which are then found by name or numeric id; other tests call MakeValue on an empty DataValueSet
 * for a single value. A second value made from the same dictionary object parses the first one's
 * write text, so binary form, text form and parsing are checked against each other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// Values made by DataValueSet from their dictionary objects read the device's binary form
    /// and the command reply's text form, write their pending value, and keep pending apart from
    /// actual through accepted and rejected writes.
    /// </summary>
    public class ValuesTests
    {
        /// <summary>
        /// Builds a byte block in the layout a device stream uses. Disposing the writer also closes
        /// the MemoryStream, and ToArray still returns the contents of a closed MemoryStream, so
        /// the bytes are taken after the using block has flushed them.
        /// </summary>
        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                write(writer);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Returns a reader at the first byte. A caller that keeps the reader can check how far a
        /// value consumed the block, as the limits test does.
        /// </summary>
        private static BinaryReader Reader(byte[] bytes)
        {
            return new BinaryReader(new MemoryStream(bytes));
        }

        /// <summary>
        /// What the request handler sends for a write: the pending value's text form.
        /// </summary>
        private static byte[] Written(DataValue value)
        {
            // The assert inside the lambda fails the test if the value refuses to write. The
            // resulting bytes are what other tests decode as ASCII.
            return Bytes(writer => Assert.True(value.OnGetValueToStream(writer)));
        }

        private static void Publish(DataValue value, byte[] deviceBytes)
        {
            // Delivers the block as a sensor publish would, with the whole block length passed as
            // the size, so the value reads its binary form from the start.
            value.CompleteServerPublish(Reader(deviceBytes), deviceBytes.Length);
        }

        private static void ReadReply(DataValue value, byte[] replyText)
        {
            // Completes a read with READ_FINISHED and the reply text. A reply the value cannot
            // parse leaves it in READ_FAILED, as the failed-request test shows.
            value.CompleteClientReadFromServer(DataValueState.READ_FINISHED, Reader(replyText), replyText.Length);
        }

        private static DataValueSet MakeSet(params DictionaryObject[] objects)
        {
            // Every object goes under one device root node with id 1 and name Sensor, and the node
            // map is keyed by both. The enumeration, object and type-definition maps stay empty.
            // Tests fetch each value afterwards through ValueSet.Item, by full name or by numeric
            // id.
            Node root = new Node(NodeType.DEVICE_ROOT, "Sensor", 1);
            foreach (DictionaryObject dictionaryObject in objects)
            {
                root.AddObject(dictionaryObject);
            }
            MultiKeyDictionary<int, string, Node> nodes = new MultiKeyDictionary<int, string, Node>();
            nodes.Add(1, "Sensor", root);
            DeviceDictionary dictionary = new DeviceDictionary("<Dictionary/>",
                new MultiKeyDictionary<int, string, EnumerationSet>(),
                new MultiKeyDictionary<int, string, DictionaryObject>(),
                nodes,
                new MultiKeyDictionary<int, string, MultiKeyDictionary<int, string, string>>());
            return new DataValueSet(false, dictionary, null, new FeatureFlags());
        }

        private static MultiKeyDictionary<int, string, string> RangeTypeDefs()
        {
            // Type definitions for range-like objects: id 1 named Min and id 2 named Max, each
            // keyed by number and by text.
            MultiKeyDictionary<int, string, string> typeDefs = new MultiKeyDictionary<int, string, string>();
            typeDefs.Add(1, "Min", "Min");
            typeDefs.Add(2, "Max", "Max");
            return typeDefs;
        }

        private static EnumerationSet ModeSet()
        {
            // Enumeration set id 7 with entries 0 Off, 1 On and 2 Auto. Binary forms carry the
            // number and text forms carry the ID, so a published 2 reads as Auto.
            return new EnumerationSet("Mode", 7, new Dictionary<int, string> { { 0, "Off" }, { 1, "On" }, { 2, "Auto" } });
        }

        [Fact]
        public void ValuesRoundTripTheirStreamFormsAndKeepPendingApartFromActual()
        {
            // Six read-write objects with ids 101 to 106 and ranges open to the full type, so no
            // dictionary range holds a value back here. Only the float's limits block, read
            // further down, restricts one of them.
            DataValueSet set = MakeSet(
                new Integer32Object(AccessType.READ_WRITE, "Sensor.Test.Count", 101, 0, new Integer32Range(int.MinValue, int.MaxValue), 0),
                new FloatObject(AccessType.READ_WRITE, "Sensor.Test.Gain", 102, 0, new FloatRange(float.MinValue, float.MaxValue), 0f, 2),
                new Integer32RangeObject(AccessType.READ_WRITE, "Sensor.Test.Range", 103, 0, new Integer32Range(int.MinValue, int.MaxValue), RangeTypeDefs()),
                new StringObject(AccessType.READ_WRITE, "Sensor.Test.Name", 104, 0, new Integer32Range(0, 32), ""),
                new EnumerationObject(AccessType.READ_WRITE, "Sensor.Test.Mode", 105, 0, ModeSet()),
                new ROI2DObject(AccessType.READ_WRITE, "Sensor.Test.SearchROI", 106, 0));

            // integer: binary in, text out and back
            Integer32Value count = (Integer32Value)set.ValueSet.Item("Sensor.Test.Count");
            // A published Int32 42 sets both actual and pending: with no write in flight, the
            // device's value also becomes the new pending value.
            Publish(count, Bytes(w => w.Write(42)));
            Assert.Equal(42, count.ActualValue);
            Assert.Equal(42, count.PendingValue);
            // A second value built from the same dictionary object starts empty. When it parses
            // the first value's write text and reaches 42, the written form and the parsed form
            // agree.
            Integer32Value countCopy = (Integer32Value)set.MakeValue(false, count.DictionaryObject, 0, 0, new TransformSettings());
            ReadReply(countCopy, Written(count));
            Assert.Equal(42, countCopy.ActualValue);

            // float with limits: the limits block follows the value (size, version, min, max)
            FloatValue gain = (FloatValue)set.ValueSet.Item(102);
            // HasLimits must be set before the publish so the value reads the limits block that
            // follows the float.
            gain.HasLimits = true;
            // The limits block is 12 bytes by its own size field: the size and version ushorts (2
            // + 2) plus the min and max floats (4 + 4).
            Publish(gain, Bytes(w => { w.Write(2.5f); w.Write((ushort)12); w.Write((ushort)1); w.Write(0f); w.Write(10f); }));
            Assert.Equal(2.5f, gain.ActualValue);
            Assert.Equal(0f, gain.Limits.MinValue);
            Assert.Equal(10f, gain.Limits.MaxValue);
            // 11 lies above the max of 10 just read, so the setter keeps the pending value at 2.5
            // instead of taking 11.
            gain.PendingValue = 11f;
            Assert.Equal(2.5f, gain.PendingValue);
            FloatValue gainCopy = (FloatValue)set.MakeValue(false, gain.DictionaryObject, 0, 0, new TransformSettings());
            ReadReply(gainCopy, Written(gain));
            Assert.Equal(2.5f, gainCopy.ActualValue);

            // range: two integers in binary, "(lower:upper)" in text
            Integer32RangeValue range = (Integer32RangeValue)set.ValueSet.Item("Sensor.Test.Range");
            // The lower bound comes first, so 3 then 9 make the range (3, 9), and the copy reaches
            // the same range from the written text.
            Publish(range, Bytes(w => { w.Write(3); w.Write(9); }));
            Assert.Equal(new Integer32Range(3, 9), range.ActualValue);
            Integer32RangeValue rangeCopy = (Integer32RangeValue)set.MakeValue(false, range.DictionaryObject, 0, 0, new TransformSettings());
            ReadReply(rangeCopy, Written(range));
            Assert.Equal(new Integer32Range(3, 9), rangeCopy.ActualValue);

            // string: length and UTF-8 bytes in binary; the write escapes it as {NNNNNNN:text}
            StringValue name = (StringValue)set.ValueSet.Item("Sensor.Test.Name");
            // The Int32 length 6 counts the UTF-8 bytes of Blob 1 that follow it.
            Publish(name, Bytes(w => { w.Write(6); w.Write(Encoding.UTF8.GetBytes("Blob 1")); }));
            Assert.Equal("Blob 1", name.ActualValue);
            // In the write text the length is padded to seven digits, so 6 becomes 0000006,
            // followed by a colon and the text itself.
            Assert.Equal("{0000006:Blob 1}", Encoding.ASCII.GetString(Written(name)));
            StringValue nameCopy = (StringValue)set.MakeValue(false, name.DictionaryObject, 0, 0, new TransformSettings());
            // A read reply carries the bare text, without the braces and length that the write
            // adds.
            ReadReply(nameCopy, Encoding.UTF8.GetBytes("Blob 1"));
            Assert.Equal("Blob 1", nameCopy.ActualValue);

            // enumeration: the number in binary, the text ID in text
            EnumerationValue mode = (EnumerationValue)set.ValueSet.Item("Sensor.Test.Mode");
            Publish(mode, Bytes(w => w.Write(2)));
            Assert.Equal("Auto", mode.ActualValue.TextID);
            Assert.Equal("Auto", Encoding.ASCII.GetString(Written(mode)));
            EnumerationValue modeCopy = (EnumerationValue)set.MakeValue(false, mode.DictionaryObject, 0, 0, new TransformSettings());
            // The reply ID auto is lower case yet maps to the entry Auto, so matching the text
            // ignores case.
            ReadReply(modeCopy, Encoding.ASCII.GetBytes("auto"));
            Assert.Equal("Auto", modeCopy.ActualValue.TextID);

            // ROI: header, shape type and five floats in binary; "(type:x:y:w:h:r)" in text, with
            // the type that was read
            ROI2DValue roi = (ROI2DValue)set.ValueSet.Item("Sensor.Test.SearchROI");
            // Two zero ushorts and the shape type come first, then five floats: 100 and 50, 200
            // and 120, and 15.
            Publish(roi, Bytes(w => { w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)ROIShapeType.Ellipse); w.Write(100f); w.Write(50f); w.Write(200f); w.Write(120f); w.Write(15f); }));
            // The asserted centre (200, 110) equals (100, 50) plus half of (200, 120). The fifth
            // float, 15, shows up as the pending shape's rotation angle.
            Assert.Equal(200, roi.ActualShape.Center.X);
            Assert.Equal(110, roi.ActualShape.Center.Y);
            Assert.Equal(15, roi.PendingShape.RotationAngle);
            // The write text starts with the number of the shape type that was read, here the
            // Ellipse published above.
            Assert.StartsWith("(1:", Encoding.ASCII.GetString(Written(roi)));
            ROI2DValue roiCopy = (ROI2DValue)set.MakeValue(false, roi.DictionaryObject, 0, 0, new TransformSettings());
            ReadReply(roiCopy, Written(roi));
            Assert.Equal(roi.ActualShape, roiCopy.ActualShape);

            // an accepted write: the request goes out with the pending value, actual follows on completion
            List<ClientRequestInitiateEventArgs> requests = new List<ClientRequestInitiateEventArgs>();
            List<DataValueState> completions = new List<DataValueState>();
            // Both handlers are attached before the push, so the outgoing request and every
            // completion state are recorded.
            count.ClientRequestWriteToServer += (s, e) => requests.Add(e);
            count.ClientRequestCompleted += (s, e) => completions.Add(e.DataValueState);
            count.PendingValue = 7;
            // The push raises a single WRITE_VALUE_TO_SERVER request whose value writes the
            // pending 7. Until completion the value reports a pending request and actual stays 42.
            count.PushValueToServer();
            Assert.Equal(ClientRequestType.WRITE_VALUE_TO_SERVER, requests.Single().RequestType);
            Assert.Equal("7", Encoding.ASCII.GetString(Written(requests.Single().DataValue)));
            Assert.True(count.IsRequestPending);
            Assert.Equal(42, count.ActualValue);
            // Completing with WRITE_FINISHED moves actual to the pending 7 and sets the state that
            // the completion handler reports.
            count.CompleteClientWriteToServer(DataValueState.WRITE_FINISHED);
            Assert.Equal(7, count.ActualValue);
            Assert.Equal(DataValueState.WRITE_FINISHED, count.DataValueState);

            // a rejected write: pending goes back to the actual value
            count.PendingValue = 8;
            count.PushValueToServer();
            // A rejection leaves actual at 7 and sets pending back to it, dropping the 8. The
            // completion list then holds both end states in order.
            count.CompleteClientWriteToServer(DataValueState.WRITE_REJECTED_BY_SERVER);
            Assert.Equal(7, count.ActualValue);
            Assert.Equal(7, count.PendingValue);
            Assert.Equal(new[] { DataValueState.WRITE_FINISHED, DataValueState.WRITE_REJECTED_BY_SERVER }, completions.ToArray());
        }

        // The device's text has a decimal point on a machine whose culture writes a comma.
        [Fact]
        public void FloatTextKeepsTheDecimalPointInACommaCulture()
        {
            DataValueSet set = MakeSet(new FloatObject(AccessType.READ_WRITE, "Sensor.Test.Gain", 102, 0, new FloatRange(float.MinValue, float.MaxValue), 0f, 2));
            FloatValue gain = (FloatValue)set.ValueSet.Item(102);
            // The thread culture is saved before switching to de-DE, which writes a decimal comma.
            // The finally block restores it, so later tests on the same thread keep their culture
            // even when an assert fails.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Publish(gain, Bytes(w => w.Write(2.5f)));
                // 2.5 is written as 2.50 with a point, and 1.25 is parsed with a point, whatever
                // the current culture.
                Assert.Equal("2.50", Encoding.ASCII.GetString(Written(gain)));
                ReadReply(gain, Encoding.ASCII.GetBytes("1.25"));
                Assert.Equal(1.25f, gain.ActualValue);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// The limits block may be shorter than the full structure: the fields it lacks keep their
        /// defaults, and a pending value outside the limits is dropped.
        /// </summary>
        [Theory]
        [InlineData(8, 0, int.MaxValue)]
        [InlineData(12, 0, 10)]
        [InlineData(16, 0, 10)]
        public void IntegerLimitsBlockOfAnySizeIsReadAndApplied(ushort size, int expectedMin, int expectedMax)
        {
            // An empty DataValueSet is enough to make a single value. HasLimits is set so the
            // publish reads a limits block after the Int32 5.
            Integer32Value value = (Integer32Value)new DataValueSet().MakeValue(false,
                new Integer32Object(AccessType.READ_WRITE, "Sensor.Test.Count", 101, 0, new Integer32Range(int.MinValue, int.MaxValue), 0), 0, 0, new TransformSettings());
            value.HasLimits = true;
            byte[] bytes = Bytes(w =>
            {
                w.Write(5);
                // The size field counts the whole block, including itself and the version. At 8
                // bytes the block holds only the min, at 12 it adds the max, and at 16 one more
                // Int32. With size 8 the max is absent and keeps its default of int.MaxValue.
                w.Write(size);
                w.Write((ushort)1);
                if (size >= 8) w.Write(0);
                if (size >= 12) w.Write(10);
                if (size >= 16) w.Write(2);
                w.Write(0x7777); // the next value in the block
            });
            BinaryReader reader = Reader(bytes);
            value.CompleteServerPublish(reader, bytes.Length);

            Assert.Equal(expectedMin, value.Limits.MinValue);
            Assert.Equal(expectedMax, value.Limits.MaxValue);
            // Reading 0x7777 next proves that the value consumed exactly the declared block size,
            // whatever that size, and left the following value in place.
            Assert.Equal(0x7777, reader.ReadInt32());
            // -1 is below the min of 0 in every case, so the setter drops it and pending stays at
            // the published 5.
            value.PendingValue = -1;
            Assert.Equal(5, value.PendingValue);
        }

        /// <summary>
        /// Listeners that skip uninitialized values (the session's bindings) see a published value
        /// as read when its change notice comes; a write in flight keeps its state and its pending
        /// value.
        /// </summary>
        [Fact]
        public void PublishedValueIsReadWhenItsChangeNoticeComes()
        {
            StringValue name = (StringValue)new DataValueSet().MakeValue(false,
                new StringObject(AccessType.READ_WRITE, "Sensor.Info.Name", 110, 0, new Integer32Range(0, 32), ""), 0, 0, new TransformSettings());
            List<DataValueState> statesAtNotice = new List<DataValueState>();
            // The handler records the state at the moment ActualValue is announced, which is when
            // a binding that skips uninitialized values would read it.
            name.PropertyChanged += (s, e) => { if (e.PropertyName == "ActualValue") statesAtNotice.Add(name.DataValueState); };
            Assert.Equal(DataValueState.VALUE_UNITIALIZED, name.DataValueState);

            Publish(name, Bytes(w => { w.Write(2); w.Write(Encoding.UTF8.GetBytes("S1")); }));
            // The state is already READ_FINISHED at the notice, not only after it.
            Assert.Equal(new[] { DataValueState.READ_FINISHED }, statesAtNotice.ToArray());

            name.PendingValue = "S2";
            name.PushValueToServer();
            // A publish that arrives while the write is in flight updates actual to S3. It changes
            // neither the WRITE_PENDING state nor the pending S2.
            Publish(name, Bytes(w => { w.Write(2); w.Write(Encoding.UTF8.GetBytes("S3")); }));
            Assert.Equal(DataValueState.WRITE_PENDING, name.DataValueState);
            Assert.Equal("S3", name.ActualValue);
            Assert.Equal("S2", name.PendingValue);
        }

        /// <summary>
        /// A failed command keeps the sensor's error text and ends in the failed state; a reply that
        /// cannot be read ends a read as failed instead of throwing.
        /// </summary>
        [Fact]
        public void FailedRequestsEndInTheirFailedStates()
        {
            DataValueSet set = new DataValueSet();
            CommandObject command = new CommandObject(AccessType.READ_WRITE, "Sensor.Inspection.AddTool", 200, 0);
            // The command's single parameter uses the Mode set, so its entries are Off, On and
            // Auto.
            command.Parameters.Add(new EnumerationObject(AccessType.READ_WRITE, "Sensor.Inspection.AddTool.Arguments.ToolType", 201, 0, ModeSet()));
            CommandValue commandValue = (CommandValue)set.MakeValue(false, command, 0, 0, new TransformSettings());
            EnumerationValue argument = (EnumerationValue)commandValue.GetParam("Sensor.Inspection.AddTool.Arguments.ToolType");
            argument.PendingValue = argument.PossibleEntries.First(e => e.TextID == "On");
            // The command's write text is a space followed by the argument's text ID, here On.
            Assert.Equal(" On", Encoding.ASCII.GetString(Written(commandValue)));

            // The variable starts at a different request type, so the assert below proves that the
            // handler ran.
            ClientRequestType requestType = ClientRequestType.WRITE_VALUE_TO_SERVER;
            commandValue.ClientExecuteCommandOnServer += (s, e) => requestType = e.RequestType;
            // Executing with the BACKGROUND_PREVIEW frame lock raises
            // EXECUTE_BACKGROUND_PREVIEW_COMMAND as the request type.
            commandValue.ExecuteCommandOnServer(FrameLockType.BACKGROUND_PREVIEW);
            Assert.Equal(ClientRequestType.EXECUTE_BACKGROUND_PREVIEW_COMMAND, requestType);
            byte[] error = Encoding.ASCII.GetBytes("Tool limit reached");
            // The failure block is plain ASCII text. The command keeps it as LastError and takes
            // the state it is given.
            commandValue.CompleteFailedServerCommand(DataValueState.COMMAND_FAILED, Reader(error), error.Length);
            Assert.Equal(DataValueState.COMMAND_FAILED, commandValue.DataValueState);
            Assert.Equal("Tool limit reached", commandValue.LastError);

            Integer32Value count = (Integer32Value)set.MakeValue(false, new Integer32Object(AccessType.READ_WRITE, "Sensor.Test.Count", 101, 0, new Integer32Range(int.MinValue, int.MaxValue), 0), 0, 0, new TransformSettings());
            // The pull starts a read. The reply twelve is not a number, so the read ends in
            // READ_FAILED without throwing, and actual keeps its initial 0.
            count.PullValueFromServer();
            ReadReply(count, Encoding.ASCII.GetBytes("twelve"));
            Assert.Equal(DataValueState.READ_FAILED, count.DataValueState);
            Assert.Equal(0, count.ActualValue);
        }

        /// <summary>
        /// Each mask of a list is written back with the shape type it was read with.
        /// </summary>
        [Fact]
        public void MaskListWritesEachShapeTypeBack()
        {
            ROI2DListValue masks = (ROI2DListValue)MakeSet(new ROI2DListObject(AccessType.READ_WRITE, "Sensor.Test.Masks", 107, 0)).ValueSet.Item("Sensor.Test.Masks");
            Publish(masks, Bytes(w =>
            {
                // A UInt32 count of 2, then for each mask two zero ushorts, the shape type and
                // five floats: 0, 0, 40, 40, 0 for the rectangle and 300, 300, 60, 60, 0 for the
                // circle.
                w.Write(2u);
                w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)ROIShapeType.Rectangle); w.Write(0f); w.Write(0f); w.Write(40f); w.Write(40f); w.Write(0f);
                w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)ROIShapeType.Circle); w.Write(300f); w.Write(300f); w.Write(60f); w.Write(60f); w.Write(0f);
            }));
            string written = Encoding.ASCII.GetString(Written(masks));
            // The text starts with the count in parentheses, then each mask in its own
            // parentheses, led by its shape type number: 0 for the rectangle and 2 for the circle,
            // followed by the circle's first coordinate, 300.
            Assert.StartsWith("(2)(0:", written);
            Assert.Contains(")(2:300", written);
        }

        /// <summary>
        /// Losing the data (omitted, disabled or missing) clears list values once; results that
        /// come back are read again.
        /// </summary>
        [Fact]
        public void ListValueIsClearedWhenItsDataBecomesUnavailable()
        {
            ROI2DListValue masks = (ROI2DListValue)new DataValueSet().MakeValue(false, new ROI2DListObject(AccessType.READ_WRITE, "Sensor.Test.Masks", 107, 0), 0, 0, new TransformSettings());
            // Text form of a one-entry list: the count (1) followed by a single shape group.
            byte[] text = Encoding.ASCII.GetBytes("(1)(0:10:20:40:40:0)");
            ReadReply(masks, text);
            Assert.Single(masks.ActualValue);
            int notices = 0;
            // Counting starts after the read, so only the clearing is counted.
            masks.PropertyChanged += (s, e) => { if (e.PropertyName == "ActualValue") notices++; };

            // Two flags that each make the data unavailable are set in a row, yet only one
            // ActualValue notice arrives, so the list is cleared once.
            masks.IsResultOmitted = true;
            masks.IsMissing = true;
            Assert.Empty(masks.ActualValue);
            Assert.False(masks.IsDataValid);
            Assert.Equal(1, notices);
        }

        /// <summary>
        /// The calibration read from its stream scales lengths and positions of values the sensor
        /// did not transform; angles stay as they are.
        /// </summary>
        [Fact]
        public void CalibrationScalesUntransformedValues()
        {
            TransformSettings calibration = new TransformSettings();
            byte[] settings = Bytes(w =>
            {
                // A 48-byte settings block: four ushorts (size 48, version 1, precision 3, then
                // 0), the float 0.5 that halves lengths and positions below, and nine coefficients
                // forming an identity matrix; 8 + 4 + 36 = 48.
                w.Write((ushort)48); w.Write((ushort)1); w.Write((ushort)3); w.Write((ushort)0);
                w.Write(0.5f);
                foreach (float coefficient in new[] { 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f }) w.Write(coefficient);
            });
            Assert.True(calibration.FromStream(Reader(settings), settings.Length));
            Assert.Equal(3, calibration.PrecisionDecimalDigits);
            // Writing into a buffer of exactly RequiredStreamSizeBytes reproduces the input bytes,
            // so the block round-trips unchanged.
            byte[] written = new byte[calibration.RequiredStreamSizeBytes];
            Assert.True(calibration.ToStream(new BinaryWriter(new MemoryStream(written)), written.Length));
            Assert.Equal(settings, written);

            FloatObject lengthObject = new FloatObject(AccessType.READ_ONLY, "Sensor.Test.Width", 108, 0, new FloatRange(float.MinValue, float.MaxValue), 0f, 2) { Physicality = PhysicalityType.LENGTH };
            // The value gets this calibration through MakeValue, and its object is marked with the
            // LENGTH physicality.
            FloatValue width = (FloatValue)new DataValueSet().MakeValue(false, lengthObject, 0, 0, calibration);
            Publish(width, Bytes(w => w.Write(40f)));
            // 40 times 0.5 gives 20, and the value's precision is the 3 read from the calibration
            // block.
            Assert.Equal(20f, width.ActualValue);
            Assert.Equal(3, width.Precision);
            // Once the value is marked as transformed by the sensor, the same published 40 is kept
            // as it is.
            width.IsTransformed = true;
            Publish(width, Bytes(w => w.Write(40f)));
            Assert.Equal(40f, width.ActualValue);

            // Positions scale the same way, so (10, 30) becomes (5, 15), while a relative angle of
            // 30 stays 30.
            XYPoint position = calibration.ForwardTransformPosition(new XYPoint(10, 30));
            Assert.Equal(5, position.X);
            Assert.Equal(15, position.Y);
            Assert.Equal(30f, calibration.ForwardTransform(PhysicalityType.ANGLE_RELATIVE, 30f));
        }

        /// <summary>
        /// String rules: length, uniqueness ignoring case, and the address format.
        /// </summary>
        [Theory]
        [InlineData("Blob 1", StringValue.StringType.ToolName, StringValue.ValidatorResult.Valid)]
        [InlineData("", StringValue.StringType.ToolName, StringValue.ValidatorResult.TooShort)]
        [InlineData("A name that is far too long for a tool", StringValue.StringType.ToolName, StringValue.ValidatorResult.TooLong)]
        [InlineData("EDGE 2", StringValue.StringType.ToolName, StringValue.ValidatorResult.NotUnique)]
        [InlineData("192.168.0.10", StringValue.StringType.IpV4Address, StringValue.ValidatorResult.Valid)]
        [InlineData("192.168.10", StringValue.StringType.IpV4Address, StringValue.ValidatorResult.InvalidFormat)]
        public void StringRulesValidateLengthUniquenessAndFormat(string text, StringValue.StringType type, StringValue.ValidatorResult expected)
        {
            // Length limits are 1 to 32, and uniqueness is checked only for tool names. Against a
            // list holding Edge 2: the empty string is below 1, the 38-character name is above 32,
            // EDGE 2 clashes when case is ignored, and 192.168.10 has three parts instead of four.
            StringValue.Rules rules = new StringValue.Rules(1, 32, type, type == StringValue.StringType.ToolName);
            Assert.Equal(expected, rules.ValidateString(text, new List<string> { "Edge 2" }));
        }

        /// <summary>
        /// A path ROI's limits list the shapes the tool allows; each listed shape is allowed, not
        /// the shape the value holds now.
        /// </summary>
        [Fact]
        public void PathRulesAllowEachListedShape()
        {
            PathROIValue path = (PathROIValue)new DataValueSet().MakeValue(false, new PathROIObject(AccessType.READ_WRITE, "Sensor.Test.Path", 109, 0), 0, 0, new TransformSettings());
            // HasLimits is set so the publish reads the limits block after the path.
            path.HasLimits = true;
            Publish(path, Bytes(w =>
            {
                // The path: two zero ushorts, the LinePath type, the four floats 10, 20, 110 and
                // 20, and a UInt32 8.
                w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)ROIShapeType.LinePath);
                w.Write(10f); w.Write(20f); w.Write(110f); w.Write(20f); w.Write(8u);
                // The limits block declares 60 bytes: size and version (4), four ushorts (8), six
                // floats (24), four UInt32s (16) and two shape entries of a type and a ushort each
                // (8).
                w.Write((ushort)60); w.Write((ushort)1);
                for (int i = 0; i < 4; i++) w.Write((ushort)0);
                for (int i = 0; i < 6; i++) w.Write(0f);
                // The third UInt32 is 2, matching the two shape entries that follow.
                w.Write(0u); w.Write(0u); w.Write(2u); w.Write(0u);
                w.Write((ushort)ROIShapeType.LinePath); w.Write((ushort)0);
                w.Write((ushort)ROIShapeType.ArcPath); w.Write((ushort)0);
            }));
            // AllowedPaths lists both shapes in block order, ArcPath included, although the value
            // holds a LinePath.
            Assert.Equal(new[] { ROIShapeType.LinePath, ROIShapeType.ArcPath }, path.PathRules.AllowedPaths.ToArray());
        }

        /// <summary>
        /// An enumeration list announces its actual value under that name when the sensor
        /// publishes it and when a write finishes; the write is the text "{count:ID...}".
        /// </summary>
        [Fact]
        public void EnumListAnnouncesItsActualValue()
        {
            EnumListValue modes = (EnumListValue)new DataValueSet().MakeValue(false, new EnumListObject(AccessType.READ_WRITE, "Sensor.Test.Modes", 111, 0, ModeSet()), 0, 0, new TransformSettings());
            int notices = 0;
            modes.PropertyChanged += (s, e) => { if (e.PropertyName == "ActualValue") notices++; };

            // A UInt32 count of 2 followed by the numbers 0 and 2 gives Off and Auto, announced
            // with one notice.
            Publish(modes, Bytes(w => { w.Write(2u); w.Write(0); w.Write(2); }));
            Assert.Equal(new[] { "Off", "Auto" }, modes.ActualValue.Select(e => e.TextID).ToArray());
            Assert.Equal(1, notices);

            // AssociatedEnums follows the set's order, so index 1 is On. The write text puts the
            // count and then the ID inside braces.
            modes.PendingValue = new[] { modes.AssociatedEnums[1] };
            Assert.Equal("{1:On}", Encoding.ASCII.GetString(Written(modes)));
            // Finishing the write moves the pending list into actual and raises the second notice.
            modes.CompleteClientWriteToServer(DataValueState.WRITE_FINISHED);
            Assert.Equal("On", modes.ActualValue.Single().TextID);
            Assert.Equal(2, notices);
        }

        /// <summary>
        /// The text forms of long lists list the first eleven entries and then count the ones
        /// left out.
        /// </summary>
        [Fact]
        public void LongListTextCountsTheEntriesLeftOut()
        {
            DataValueSet set = new DataValueSet();
            ObjectListValue objects = (ObjectListValue)set.MakeValue(false, new ObjectListObject(AccessType.READ_ONLY, "Sensor.Test.Objects", 112, 0, RangeTypeDefs()), 0, 0, new TransformSettings());
            // Twelve objects of seven zero Int32 fields each. The text lists eleven of them and
            // reports the twelfth as 1 more.
            Publish(objects, Bytes(w => { w.Write(12); for (int i = 0; i < 12 * 7; i++) w.Write(0); }));
            Assert.EndsWith("... 1 more objects...", objects.ToString());

            OperandListValue operands = (OperandListValue)set.MakeValue(false, new OperandListObject(AccessType.READ_ONLY, "Sensor.Test.Operands", 113, 0), 0, 0, new TransformSettings());
            // Twelve operand entries, each made of three Int32s, 20 bytes and one more Int32, for
            // 36 bytes each.
            Publish(operands, Bytes(w => { w.Write(12); for (int i = 0; i < 12; i++) { w.Write(1); w.Write(2); w.Write(3); w.Write(new byte[20]); w.Write(0); } }));
            Assert.EndsWith("... and 1 more entries", operands.ToString());

            GenericReferenceListValue references = (GenericReferenceListValue)set.MakeValue(false, new GenericReferenceListObject(AccessType.READ_ONLY, "Sensor.Test.References", 114, 0), 0, 0, new TransformSettings());
            Publish(references, Bytes(w =>
            {
                // A header of two ushorts comes before the Int32 count of 12. Each entry then
                // starts with the type constant, followed by the same fields as an operand entry.
                w.Write((ushort)1); w.Write((ushort)0); w.Write(12);
                for (int i = 0; i < 12; i++) { w.Write(GenericReferenceListValue.GENERIC_REFERENCE_TYPE_VCI_INPUT_BLOCK); w.Write(1); w.Write(2); w.Write(3); w.Write(new byte[20]); w.Write(0); }
            }));
            Assert.EndsWith("... and 1 more entries", references.ToString());
        }

        /// <summary>
        /// A list taken from a value's getter and set back, as an editor does after changing it,
        /// keeps its entries; an integer list with an entry out of range is refused and leaves the
        /// pending list as it was.
        /// </summary>
        [Fact]
        public void ListSetBackFromItsGetterKeepsItsEntries()
        {
            DataValueSet set = new DataValueSet();
            Integer32ListValue counts = (Integer32ListValue)set.MakeValue(false, new Integer32ListObject(AccessType.READ_WRITE, "Sensor.Test.Counts", 115, 0, new Integer32Range(0, 100)), 0, 0, new TransformSettings());
            // The list the getter returns, changed and then set back, ends with all three entries.
            counts.PendingValue = new List<int> { 1, 2 };
            List<int> edited = counts.PendingValue;
            edited.Add(3);
            counts.PendingValue = edited;
            Assert.Equal(new[] { 1, 2, 3 }, counts.PendingValue);
            // 200 lies outside the object's range of 0 to 100, so the setter throws
            // ArgumentOutOfRangeException and the pending list stays 1, 2, 3.
            Assert.Throws<ArgumentOutOfRangeException>(() => counts.PendingValue = new List<int> { 5, 200 });
            Assert.Equal(new[] { 1, 2, 3 }, counts.PendingValue);

            FloatListValue gains = (FloatListValue)set.MakeValue(false, new FloatListObject(AccessType.READ_WRITE, "Sensor.Test.Gains", 116, 0, new FloatRange(0f, 100f), 2), 0, 0, new TransformSettings());
            gains.PendingValue = new List<float> { 1.5f, 2.5f };
            // Setting the getter's result straight back must keep the entries, and this holds for
            // floats, enumerations and objects alike.
            gains.PendingValue = gains.PendingValue;
            Assert.Equal(new[] { 1.5f, 2.5f }, gains.PendingValue);

            EnumListValue modes = (EnumListValue)set.MakeValue(false, new EnumListObject(AccessType.READ_WRITE, "Sensor.Test.Modes", 111, 0, ModeSet()), 0, 0, new TransformSettings());
            modes.PendingValue = new[] { modes.AssociatedEnums[1], modes.AssociatedEnums[2] };
            modes.PendingValue = modes.PendingValue;
            Assert.Equal(new[] { "On", "Auto" }, modes.PendingValue.Select(e => e.TextID).ToArray());

            ObjectListValue objects = (ObjectListValue)set.MakeValue(false, new ObjectListObject(AccessType.READ_WRITE, "Sensor.Test.Objects", 112, 0, RangeTypeDefs()), 0, 0, new TransformSettings());
            // One object with only its image X coordinate set to 4 is enough to show that the
            // entry survives the set.
            objects.PendingValue = new List<ObjectListValue.Object_T> { new ObjectListValue.Object_T { locationXInImageCoordinate = 4f } };
            objects.PendingValue = objects.PendingValue;
            Assert.Equal(4f, Assert.Single(objects.PendingValue).locationXInImageCoordinate);
        }
    }
}
