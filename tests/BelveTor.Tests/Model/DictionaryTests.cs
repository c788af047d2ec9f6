/*
 * Parses device dictionary XML, both a shipped file and small hand-built documents. It checks the
 * nodes, typed objects, enumeration sets and type definitions that DeviceDictionary returns by
 * numeric ID and by dotted name. The shipped file is read through a stream that hands out at most
 * 64 bytes a read, so the parser has to keep reading until it has the full length. Hand-built
 * documents get a root named Sensor with NumericID 1, so their dotted names start with Sensor.
 * Further tests cover objects and methods the parser leaves out, physics names, formatting of a
 * 16-bit field and malformed XML.
 */
using System;
using System.IO;
using System.Linq;
using BelveTor.Model.Dictionary;
using BelveTor.Services;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// A device dictionary XML parsed into nodes, typed objects, enumerations and type
    /// definitions, found by numeric ID and by dotted name.
    /// </summary>
    public class DictionaryTests
    {
        private static DeviceDictionary ParseShippedFile()
        {
            // The session hands the parser the raw payload bytes and their length; a stream may
            // give them a piece at a time.
            byte[] payload = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(new Uri(typeof(DictionaryTests).Assembly.CodeBase).LocalPath), "Data", "dictionary.xml"));
            using (var reader = new BinaryReader(new ChunkedStream(payload)))
            {
                // The length passed is the whole file, so the parser must collect all of it
                // through many short reads.
                return new DeviceDictionaryParser().ParseDictionary(reader, payload.Length);
            }
        }

        /// <summary>A stream that gives at most 64 bytes a read, as a network stream may.</summary>
        private class ChunkedStream : MemoryStream
        {
            public ChunkedStream(byte[] bytes) : base(bytes) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Capping count at 64 means a 1000-byte request returns 64 bytes. Code that
                // assumes one Read fills its buffer would get short data.
                return base.Read(buffer, offset, Math.Min(count, 64));
            }
        }

        private static DeviceDictionary Parse(string enumerations, string nodes)
        {
            // Wraps the given fragments in the document shape the parser expects: enumerations, an
            // empty Types section, and the object model under a root node named Sensor.
            return new DeviceDictionaryParser().ParseDictionary(
                "<VciAutoText><Definitions><Enumerations>" + enumerations + "</Enumerations><Types /></Definitions>" +
                "<ObjectModel TextID=\"Sensor\" NumericID=\"1\">" + nodes + "</ObjectModel></VciAutoText>");
        }

        [Fact]
        public void ParsesNodesObjectsEnumerationsAndTypesFoundByIdAndName()
        {
            DeviceDictionary dictionary = ParseShippedFile();

            Assert.Equal("Sensor", dictionary.RootNode.TextID);
            // Only the three direct children of the root are listed, in this order.
            Assert.Equal(new[] { "Sensor.Info", "Sensor.Components", "Sensor.System" }, dictionary.RootNode.SubNodes.Select(n => n.TextID));
            Node imager = dictionary.GetNode("Sensor.Components.Imager");
            // The same Node instance is reached by name, by numeric ID and through Find from the
            // root.
            Assert.Same(imager, dictionary.GetNode(21));
            Assert.Same(dictionary.GetNode(30), dictionary.RootNode.Find("Sensor.Components.Imager.FOV"));

            var exposure = Assert.IsType<FloatObject>(dictionary.GetObject("Sensor.Components.Imager.Exposure"));
            Assert.Same(exposure, dictionary.GetObject(22));
            Assert.Equal(AccessType.READ_WRITE, exposure.AccessType);
            Assert.Equal(PhysicalType.MICROTIME, exposure.PhysicalType);
            Assert.Equal("Exposure", exposure.ShortTextID);
            Assert.Equal(AccessType.READ_ONLY, Assert.IsType<Integer32Object>(dictionary.GetObject(11)).AccessType);
            Assert.IsType<StringObject>(dictionary.GetObject("Sensor.Info.Device.ReleaseType"));
            Assert.IsType<XMLFileObject>(dictionary.GetObject("Sensor.Info.ObjectModel"));
            Assert.IsType<BooleanObject>(dictionary.GetObject(25));
            Assert.IsType<Uint32Object>(dictionary.GetObject(42));
            var roi = Assert.IsType<ROI2DObject>(dictionary.GetObject("Sensor.Components.Imager.SearchROI"));
            Assert.Equal(PhysicalityType.AGGREGATE_ROI_SHAPE, roi.Physicality);

            // An object typed by an enumeration carries that enumeration's set.
            var trigger = Assert.IsType<EnumerationObject>(dictionary.GetObject(24));
            Assert.Same(dictionary.GetEnumerationSet("TriggerMode"), trigger.EnumerationSet);
            Assert.Same(trigger.EnumerationSet, dictionary.GetEnumerationSet(100));
            // GetValue maps enumerator ID 1 to its text.
            Assert.Equal("External", trigger.EnumerationSet.GetValue(1));
            Assert.Equal(new[] { "Internal", "External", "Continuous" }, trigger.PossibleValues);

            // An aggregate object takes its member layout from the Types section.
            var gain = Assert.IsType<Integer32RangeObject>(dictionary.GetObject("Sensor.Components.Imager.Gain"));
            Assert.Same(dictionary.GetTypeDef("Integer32Range"), gain.TypeDefs);
            Assert.Same(gain.TypeDefs, dictionary.GetTypeDef(200));
            // Item 2 of the Integer32Range type has the secondary key Maximum and the member type
            // Integer32.
            Assert.Equal("Maximum", gain.TypeDefs.SecondaryKey(2));
            Assert.Equal("Integer32", gain.TypeDefs.Item(2));
            Assert.Equal("Float", dictionary.GetTypeDef(201).Item(0));

            // A method is a command object on its node, with its arguments as parameters.
            var method = Assert.IsType<CommandObject>(dictionary.GetObject("Sensor.System.ProductChange.RemoveInspection"));
            Assert.Equal(ObjectType.METHOD, method.ObjectType);
            Assert.Equal(AccessType.CONSTANT, method.AccessType);
            Assert.Contains(method, dictionary.GetNode(41).Objects);
            // The method's single parameter is the same instance the dictionary holds under ID 44.
            Assert.Same(dictionary.GetObject(44), Assert.Single(method.Parameters));
            Assert.Equal("Sensor.System.ProductChange.RemoveInspection.Arguments.InspectionNumber", method.Parameters[0].TextID);

            // A base belongs to its node only.
            Assert.Equal(ObjectType.BASE, Assert.IsType<BaseTypeObject>(imager.Objects.Last()).ObjectType);
            // The base object sits in the node's list but cannot be looked up in the dictionary by
            // name.
            Assert.Null(dictionary.GetObject("Sensor.Components.Imager.Base"));
        }

        [Fact]
        public void NodeHoldsTheObjectRegisteredUnderItsIds()
        {
            DeviceDictionary dictionary = ParseShippedFile();

            Node imager = dictionary.GetNode(21);
            // The node lists exposure first and the trigger third, as the same instances the
            // dictionary returns by ID and by name.
            Assert.Same(dictionary.GetObject(22), imager.Objects[0]);
            Assert.Same(dictionary.GetObject("Sensor.Components.Imager.Trigger"), imager.Objects[2]);
        }

        [Fact]
        public void EachEnumerationKeepsItsOwnValues()
        {
            DeviceDictionary dictionary = Parse(
                "<Enumeration NumericID=\"100\" TypeID=\"TriggerMode\"><Enumerator ID=\"0\" TextID=\"Internal\" /><Enumerator ID=\"1\" TextID=\"External\" /></Enumeration>" +
                "<Enumeration NumericID=\"101\" TypeID=\"Polarity\"><Enumerator ID=\"0\" TextID=\"Dark\" /><Enumerator ID=\"1\" TextID=\"Light\" /><Enumerator ID=\"2\" TextID=\"Either\" /></Enumeration>",
                "<Node TextID=\"Io\" NumericID=\"10\"><Object TextID=\"Trigger\" NumericID=\"11\" TypeID=\"TriggerMode\" Mode=\"RW\" /></Node>");

            var trigger = (EnumerationObject)dictionary.GetObject(11);
            // The trigger gets only TriggerMode's two values, not Polarity's three.
            Assert.Equal(new[] { "Internal", "External" }, trigger.EnumerationDictionary.Values.ToArray());
            Assert.Equal(new[] { "Dark", "Light", "Either" }, dictionary.GetEnumerationSet("Polarity").EnumerationDictionary.Values.ToArray());
        }

        [Theory]
        [InlineData("Physics=\"Angle\"", PhysicalType.ANGLE, PhysicalityType.NONE)]
        [InlineData("Physics=\"FloatTime\"", PhysicalType.FLOATTIME, PhysicalityType.NONE)]
        [InlineData("Physicality=\"AngleAbsolute\"", PhysicalType.NONE, PhysicalityType.ANGLE_ABOSLUTE)]
        [InlineData("Physicality=\"FloatTime\"", PhysicalType.NONE, PhysicalityType.TIME_FLOAT)]
        [InlineData("Physicality=\"ROIPathWidth\"", PhysicalType.NONE, PhysicalityType.ROI_PATH_WIDTH)]
        [InlineData("Physicality=\"AggregateMeasuredResult\"", PhysicalType.NONE, PhysicalityType.AGGREGATE_MEASURED_RESULT)]
        [InlineData("Physicality=\"NoScaling\"", PhysicalType.NONE, PhysicalityType.NO_SCALING)]
        public void PhysicsAndPhysicalityNamesMapToTheirKinds(string attribute, PhysicalType physics, PhysicalityType physicality)
        {
            // A Float object carrying only the attribute under test, so the property it does not
            // set is expected to stay NONE.
            DictionaryObject obj = Parse("", "<Node TextID=\"M\" NumericID=\"10\"><Object TextID=\"Value\" NumericID=\"11\" TypeID=\"Float\" Mode=\"RO\" " + attribute + " /></Node>").GetObject(11);

            Assert.Equal(physics, obj.PhysicalType);
            Assert.Equal(physicality, obj.Physicality);
        }

        [Theory]
        [InlineData("TypeID=\"NoSuchType\" Mode=\"RW\"")]
        [InlineData("TypeID=\"Float\" Mode=\"Sometimes\"")]
        [InlineData("TypeID=\"Float\" Mode=\"RW\" Physicality=\"Unheard\"")]
        [InlineData("TypeID=\"Float\" Mode=\"RW\" HexFormat=\"maybe\"")]
        public void BadObjectIsLeftOutAndTheRestParsed(string attributes)
        {
            // Each bad attribute set drops object 11, while the object after it still parses.
            DeviceDictionary dictionary = Parse("",
                "<Node TextID=\"M\" NumericID=\"10\"><Object TextID=\"Bad\" NumericID=\"11\" " + attributes + " />" +
                "<Object TextID=\"Good\" NumericID=\"12\" TypeID=\"Integer16\" /></Node>");

            Assert.Null(dictionary.GetObject(11));
            // Good has no Mode attribute, so its access type is NONE.
            Assert.Equal(AccessType.NONE, Assert.Single(dictionary.GetNode("Sensor.M").Objects).AccessType);
            Assert.Same(dictionary.GetObject("Sensor.M.Good"), dictionary.GetNode(10).Objects[0]);
        }

        [Fact]
        public void BadMethodIsLeftOutAndTheRestParsed()
        {
            // The method here has no NumericID attribute. Afterwards the node holds only the Good
            // object.
            DeviceDictionary dictionary = Parse("",
                "<Node TextID=\"M\" NumericID=\"10\"><Object TextID=\"Good\" NumericID=\"12\" TypeID=\"Integer16\" />" +
                "<Method TextID=\"Bad\" TypeID=\"Method\" Mode=\"C\"><Arguments TextID=\"Arguments\" /></Method></Node>");

            Assert.Same(dictionary.GetObject("Sensor.M.Good"), Assert.Single(dictionary.GetNode(10).Objects));
        }

        // A 16-bit unsigned field is formatted from its two bytes, leaving the next field in place.
        [Fact]
        public void Uint16FieldIsFormattedFromItsTwoBytes()
        {
            var port = new Uint16Object(AccessType.READ_ONLY, "Sensor.Test.Port", 50, 0, new BelveTor.Model.Common.Uint16Range(0, 65535), 0);
            // Little-endian: 0x34, 0x12 reads as 0x1234 = 4660, then 0x07, 0x00 reads as 7. This
            // shows the first call took exactly two bytes.
            var reader = new BinaryReader(new MemoryStream(new byte[] { 0x34, 0x12, 0x07, 0x00 }));

            Assert.Equal("4660", port.ToString(reader));
            Assert.Equal("7", port.ToString(reader));
        }

        [Fact]
        public void MalformedTextThrows()
        {
            // The elements are never closed, so the XML reader throws. ThrowsAny also accepts a
            // type derived from XmlException.
            Assert.ThrowsAny<System.Xml.XmlException>(() => new DeviceDictionaryParser().ParseDictionary("<VciAutoText><ObjectModel>"));
        }
    }
}
