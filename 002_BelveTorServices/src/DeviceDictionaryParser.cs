/*
 * Turns a device's XML description into a DeviceDictionary. ParseDictionary first reads the
 * Definitions section into enumeration sets and type definitions. It then walks each ObjectModel
 * tree through enumerateNodes, which builds Node and DictionaryObject instances with makeNode,
 * makeObject and makeBaseObject. The results accumulate in four MultiKeyDictionary fields keyed by
 * numeric ID and by name; ParseDictionary clears each one as it reaches its section and then hands
 * them to the DeviceDictionary constructor. Definitions must be read before the object model,
 * because makeObject resolves TypeID text against VCITypes, the enumeration sets and the type
 * definitions. Errors while loading the XML, reading definitions or making nodes propagate to the
 * caller, while a failure inside makeObject or makeBaseObject is logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Reflection;
using log4net;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Services
{
    /// <summary>
    /// This parser expects a VCI AutoText style of Xml.  This style is created by the various VCI code builders.
    ///  
    ///   VCI AutoText:  Tags required for use by this parser.
    ///     Top Level Xml Element
    ///     <ObjectModel>
    ///
    ///     Common Attributes:
    ///          [TextID]     : This is the variable name, char[64] standard comes from this.
    ///          [NumericID]  : The true ID this variable will have with in the camera.
    ///          [HexFormat]  : (optional, default is false) If false, formatted as a decimal in the GUI.
    ///          [Mode]       : Cntrol, ReadOnly, ReadWrite
    ///
    ///     The rest can be filled in with Aggregate Nodes and associated Objects.
    ///     <Node TextID="SomeTextID" NumericID="Some32BitNumber" >
    ///       <Object TextID="SomeTextID" NumericID="Some32BitNumber" TypeID="Float" HexFormat="False"/>
    ///       <Object TextID="SomeTextID" NumericID="Some32BitNumber" TypeID="Float" HexFormat="False"/>
    ///     </Node>
    ///
    ///     Special Attributes:
    ///          [Format]     : (Float, optional, default is "%f")
    ///          [UseEnum]    : (Float, optional, default is "False") 
    ///          [EnumTypeID] : (Float:UseEnum=True, EnumList, required) Dynamic enumeration
    ///
    ///          [EnumTypeID]    : (Enumeration, EnumList, required) 
    /// </summary>
    public class DeviceDictionaryParser
    {
        /// <summary>
        /// Passed as the resource ID to every object makeObject builds, and also used as the index
        /// key of each simple type definition parsed from the Types section.
        /// </summary>
        private const int RESOURCE_ID = 0;               // Use this until FW 2.0.0 has real IDs.

        /// <summary>
        /// Error logger for the class, named after the declaring type through reflection; load
        /// failures, unknown types and objects that could not be built are reported here.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Separate named logger that receives a debug trace of enumerations, types, nodes and
        /// objects as they are parsed, so that trace can be enabled apart from the error log.
        /// </summary>
        private static readonly ILog DataLog = LogManager.GetLogger("TheDataLogger");

        //---------------------------------------------------------------------
        // __________                             .__                 
        // \______   \ ____   ____   ___________|  |   ____   ______
        //  |     ___// __ \ /    \_/ __ \_  __ \  | _/ __ \ /  ___/
        //  |    |   \  ___/|   |  \  ___/|  | \/  |_\  ___/ \___ \ 
        //  |____|    \___  >___|  /\___  >__|  |____/\___  >____  >
        //                \/     \/     \/                 \/     \/ 
        //---------------------------------------------------------------------
        #region Recorders

        public MultiKeyDictionary<int, string, MultiKeyDictionary<int, string, string>> TypeDefsDictionary
        {
            // Returns the field itself, so its contents change whenever a later parse clears and
            // refills the Types section; makeObject also reads it by type name while building
            // aggregate objects.
            get { return _TypeDefsDictionary; }
        }

        #endregion Recorders

        //---------------------------------------------------------------------
        //   ________ _____________________  _________ _______________________ 
        //  /  _____/ \_   _____/\__    ___/ /   _____//   _____/\__    ___/  _____/ 
        // /   \  ___  |    __)    |    |    \_____  \ \_____  \   |    | /   \  ___ 
        // \    \_\  \ |     \     |    |    /        \/        \  |    | \    \_\  \
        //  \______  / \___  /     |____|   /_______  /_______  /  |____|  \______  /
        //         \/      \/                        \/        \/                  \/ 
        //---------------------------------------------------------------------
        #region Getters

        private int GetNodeCountFromElements(IEnumerable<XElement> elements)
        {
            // Counts the elements whose Value is non-null; XElement.Value gives an empty string
            // rather than null for an element without text, so empty elements are counted as well.
            return elements.Where(p => p.Value != null).Count();
        }

        /// <summary>
        /// Builds the dotted name used as a node's or object's name key: the element's own TextID
        /// prefixed by the TextID of every ancestor that has one.
        /// </summary>
        private string GetLongNodeName(XElement element)
        {
            string fullyQualifiedName = "";
            if (element.Attribute("TextID") != null)
            {
                fullyQualifiedName = element.Attribute("TextID").Value;
                // Ancestors() runs from the parent upward, so prepending each one puts the
                // outermost first: an Object "Gain" in Node "Tool" in ObjectModel "Cam" becomes
                // "Gain", then "Tool.Gain", then "Cam.Tool.Gain".
                foreach (XElement field in element.Ancestors() )
                {
                    // An ancestor without a TextID adds no segment and no extra dot.
                    if (field.Attribute("TextID") != null)
                    {
                        fullyQualifiedName = field.Attribute("TextID").Value + "." + fullyQualifiedName;
                    }
                }
            }
            else if (element.Attribute("TypeID") != null)
            {
                fullyQualifiedName = element.Attribute("TypeID").Value;
            }
            return fullyQualifiedName;
        }
        #endregion Getters

        //---------------------------------------------------------------------
        //   _________ ___________________________  ________ ________________________  ________________________ 
        //  /   _____/ \_____  \__    ___/\_____  \ \_____  \\______   \_   _____/  / _____/\__    ___/  _____/ 
        //  \_____  \   /   |   \|    |    /  / \  \ /   |   \|       _/|    __)_  /   \  ___  |    |  \   \  ___ 
        //  /        \ /    |    \    |   /   \_/.  \    |    \    |   \|        \ \    \_\  \ |    |   \    \_\  \
        // /_______  / \_______  /____|   \_____\ \_/\_______  /____|_  /_______  /  \______  / |____|    \______  /
        //         \/          \/                \__>        \/       \/        \/          \/                  \/ 
        //---------------------------------------------------------------------
        #region Setters
        
        public DeviceDictionary ParseDictionary(BinaryReader bufferReader, int bufferLength)
        {
            try
            {
                // ReadBytes returns fewer than bufferLength bytes if the stream ends first, and
                // the shortened text then fails to load if it cuts the XML off.
                byte[] buffer = bufferReader.ReadBytes(bufferLength);
                // Encoding.UTF8 replaces invalid byte sequences with a replacement character
                // instead of throwing, so bad bytes surface later as XML or attribute errors.
                string vciAutoText = Encoding.UTF8.GetString(buffer);
                return ParseDictionary(vciAutoText);
            }
            catch (Exception err)
            {
                // Logs only the message and rethrows with a bare throw, which keeps the original
                // stack trace; an XML load error is logged twice, once in the string overload and
                // once here.
                Log.ErrorFormat("Exception loading xml\n{0}", err.Message);
                throw;
            }
        }
        #endregion Setters

        /// <summary>
        /// Enumeration sets from the Definitions section, keyed by the Enumeration's NumericID and
        /// its TypeID text; makeObject finds them by TypeID or by an EnumTypeID attribute.
        /// </summary>
        private MultiKeyDictionary<int, string, EnumerationSet> _EnumerationSetDictionary = new MultiKeyDictionary<int, string, EnumerationSet>();
        /// <summary>
        /// Each object makeObject builds is registered here under its numeric ID and dotted name;
        /// Base objects from makeBaseObject are not added.
        /// </summary>
        private MultiKeyDictionary<int, string, DictionaryObject> _ObjectDictionary = new MultiKeyDictionary<int, string, DictionaryObject>();
        /// <summary>
        /// Each node made through makeNode, including the node of every Method, registered under
        /// its numeric ID and dotted name at the moment it is created.
        /// </summary>
        private MultiKeyDictionary<int, string, Node> _NodeDictionary = new MultiKeyDictionary<int, string, Node>();
        /// <summary>
        /// Type definitions from the Types section, keyed by type ID and name; each value maps an
        /// index and a member name to that member's type text.
        /// </summary>
        private MultiKeyDictionary<int, string, MultiKeyDictionary<int, string, string>> _TypeDefsDictionary = new MultiKeyDictionary<int, string, MultiKeyDictionary<int,string,string>>();
        /// <summary>
        /// Set from each ObjectModel element in turn, so with several it holds the last one; it is
        /// the parent under which the top-level Nodes are attached.
        /// </summary>
        private Node _RootNode;

        /// <summary>
        /// Builds the dictionaries in a fixed order: enumerations and types from every Definitions
        /// element first, then the object tree from every ObjectModel element, because makeObject
        /// looks up what the first pass stored. Only XML load errors are caught and logged here; an
        /// exception while reading definitions or making nodes leaves this method, while a bad
        /// object is dropped inside makeObject.
        /// </summary>
        public DeviceDictionary ParseDictionary(string vciAutoText)
        {
            XElement deviceElement;
            try
            {
                // The text is turned back into UTF-8 bytes and read through a StreamReader;
                // malformed XML makes XElement.Load throw.
                deviceElement = XElement.Load(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(vciAutoText))));
            }
            catch (Exception err)
            {
                Log.ErrorFormat("Exception loading xml\n{0}", err.Message);
                // Nothing has been cleared yet at this point, so when the XML fails to load the
                // dictionaries from the previous parse are left as they were.
                throw;
            }

            //---------------------------------------------------------------------
            // Parse Enumeration Definitions
            //---------------------------------------------------------------------
            _EnumerationSetDictionary.Clear();      // Make sure its empty
            Dictionary<int, string> enumSet = new Dictionary<int, string>();

            // Only Definitions elements directly under the root are read. A missing NumericID,
            // TypeID, ID or TextID attribute makes .Value throw NullReferenceException, and
            // non-decimal text makes Convert.ToInt32 throw; this method catches neither.
            foreach (XElement definitionElement in deviceElement.Elements("Definitions"))
            {
                DataLog.DebugFormat("{0}", definitionElement.Name.ToString());

                foreach (XElement enumerationElement in definitionElement.Elements("Enumerations"))
                {
                    DataLog.DebugFormat("   {0}", enumerationElement.Name.ToString());

                    foreach (var field in enumerationElement.Elements("Enumeration"))
                    {
                        string numericIDStr = field.Attribute("NumericID").Value;
                        int numericID = Convert.ToInt32(numericIDStr);
                        // setID keeps the Enumeration's own ID, because numericID is reused below
                        // for each Enumerator.
                        int setID = numericID;
                        string typeIDStr = field.Attribute("TypeID").Value;
                        var hexFormat = field.Attribute("HexFormat");
                        if (null != hexFormat)
                        {
                            Convert.ToBoolean(hexFormat.Value);
                        }

                        // GetLongNodeName serves only the debug trace here; enumeration sets are
                        // keyed by TypeID, not by a dotted name.
                        DataLog.DebugFormat("      [{0}, {1}] : {2}", numericIDStr, typeIDStr, GetLongNodeName(field));
                        // Each Enumeration gets its own dictionary, since the EnumerationSet built
                        // from it keeps the instance.
                        enumSet = new Dictionary<int, string>();

                        // Each Enumerator contributes an ID and a name; Dictionary.Add throws
                        // ArgumentException when two Enumerators in one Enumeration share an ID.
                        foreach (var field2 in field.Elements("Enumerator"))
                        {
                            numericIDStr = field2.Attribute("ID").Value;
                            numericID = Convert.ToInt32(numericIDStr);
                            string nameStr = field2.Attribute("TextID").Value;
                            hexFormat = field2.Attribute("TypeID");
                            if (null != hexFormat)
                            {
                                Convert.ToBoolean(hexFormat.Value);
                            }
                            DataLog.DebugFormat("         [{0}, {1}]", numericIDStr, nameStr);

                            // Add description to EnumSet
                            enumSet.Add(numericID, nameStr);
                        }
                        // An Enumeration with no Enumerators is not registered, so an Object whose
                        // TypeID names it later fails as an unknown type, and makeObject returns
                        // null for it.
                        if (enumSet.Count > 0)
                        {
                            // Add set to Dictionary
                            _EnumerationSetDictionary.Add(setID, typeIDStr, new EnumerationSet(typeIDStr, setID, enumSet));
                        }
                    }
                }

                //---------------------------------------------------------------------
                // Parse Type Definitions 
                //---------------------------------------------------------------------
                _TypeDefsDictionary.Clear();      // Make sure its empty

                // The Types of a Definitions element are read after that element's enumerations.
                IEnumerable<XElement> typeElements = definitionElement.Elements("Types");
                foreach (XElement typeElement in typeElements)
                {
                    DataLog.DebugFormat("   {0}", typeElement.Name.ToString());

                    foreach (var field in typeElement.Elements("Type"))
                    {
                        string numericIDStr = field.Attribute("ID").Value;
                        int numericID = Convert.ToInt32(numericIDStr);
                        string nameStr = field.Attribute("TextID").Value;

                        // A Type with SubType children is an aggregate: each SubType becomes one
                        // entry keyed by its Index and TextID, with its Type text as value, so
                        // Index="1" TextID="Max" Type="Float" gives 1/"Max" -> "Float".
                        IEnumerable<XElement> subtypeElement = field.Elements("SubType");
                        if (subtypeElement.Count() != 0 )
                        {
                           // Create a new aggregate type
                            MultiKeyDictionary<int, string, string> dictionaryNameSet = new MultiKeyDictionary<int, string, string>();
                            DataLog.DebugFormat("      [{0}, {1}] : Aggregate:", numericIDStr, nameStr);
                            foreach (XElement elem1 in subtypeElement)
                            {
                                // Index is parsed with Convert.ToInt32, so it must be decimal text
                                // within Int32 range; a missing Index, TextID or Type attribute
                                // throws out of the parse.
                                int index = Convert.ToInt32(elem1.Attribute("Index").Value);
                                string subNameStr = elem1.Attribute("TextID").Value;
                                string subTypeStr = elem1.Attribute("Type").Value;
                                dictionaryNameSet.Add(index, subNameStr, subTypeStr);

                                DataLog.DebugFormat("           [{0}, {1}] : {2}", subNameStr, index, subTypeStr);
                            }

                            // Add it to the Type Definitions Dictionary
                            _TypeDefsDictionary.Add(numericID, nameStr, dictionaryNameSet);
                        }
                        else
                        {
                            // Create a simple type that is the same name as the real type
                            MultiKeyDictionary<int, string, string> dictionaryNameSet = new MultiKeyDictionary<int, string, string>();
                            // A type without SubTypes still gets a one-entry set keyed by
                            // RESOURCE_ID (0) and its own name, with its own name as the value:
                            // Type ID="4" TextID="Float" is stored under 4/"Float" as {0/"Float"
                            // -> "Float"}. Simple and aggregate types therefore share one shape.
                            dictionaryNameSet.Add(RESOURCE_ID, nameStr, nameStr);
                            _TypeDefsDictionary.Add(numericID, nameStr, dictionaryNameSet);
                            DataLog.DebugFormat("      [{0}, {1}]", numericIDStr, nameStr);
                        }
                    }
                }
            }

            // Objects and nodes are cleared only now, after the definitions pass, because
            // makeObject and makeNode add to them while the tree is walked.
            _ObjectDictionary.Clear();      // Make sure its empty
            _NodeDictionary.Clear();      // Make sure its empty

            // Only the Node children of each ObjectModel are walked; an Object or Method placed
            // directly under an ObjectModel is not read.
            foreach (XElement objectModelElement in deviceElement.Elements("ObjectModel"))
            {
                // Make the ObjectModelNode from the xml
                _RootNode = makeNode(objectModelElement);

                // Create the rest of the tree
                enumerateNodes(objectModelElement.Elements("Node"), _RootNode);
            }

            // The four dictionary fields are passed to the DeviceDictionary constructor together
            // with the source text; _RootNode is not passed.
            return new DeviceDictionary(vciAutoText, _EnumerationSetDictionary, _ObjectDictionary, _NodeDictionary, _TypeDefsDictionary);
        }

        //---------------------------------------------------------------------
        // __________                     ____   ___ _________ 
        // \______   \ _______  __ ____  |    |  \   \_   ___ \
        //  |    |  _//  _ \  \/ // __ \ |    |  /   /    \  \/
        //  |    |   (  <_> )   /\  ___/ |    |_/   /\     \____
        //  |______  /\____/ \_/  \___  >_______ \___\ \______ /
        //         \/	             \/        \/   \/        \/ 
        //---------------------------------------------------------------------
        #region Node and Object Construction

        private Node makeNode(NodeType nodeType, string longName, int numericID)
        {
            // Each node is registered under both its numeric ID and its dotted name as soon as it
            // is made, before any parent adds it.
            Node node = new Node(nodeType, longName, numericID);
            _NodeDictionary.Add(numericID, longName, node);
            return node;
        }

        private Node makeNode(NodeType nodeType, string longName, int numericID, bool isReferenceNode)
        {
           // Same as the overload above, but also passes the reference-node flag to the Node
           // constructor.
           Node node = new Node(nodeType, longName, numericID, isReferenceNode);
           _NodeDictionary.Add(numericID, longName, node);
           return node;
        }

        /// <summary>
        /// Builds a node from a Node, Method or ObjectModel element. The name is the dotted path
        /// from GetLongNodeName, the ID comes from NumericID, and the NodeType comes from the
        /// element name through KnownXmlTypes. It returns null without registering anything when
        /// TextID or NumericID is missing, but a non-decimal NumericID or an element name missing
        /// from KnownXmlTypes throws to the caller.
        /// </summary>
        private Node makeNode(XElement element)
        {
            Node node = null;
            String fullyQualifiedName = GetLongNodeName(element);
            XAttribute textIDAttribute = element.Attribute("TextID");
            if (null == textIDAttribute)
            {
                return null;
            }
            String nodeName = textIDAttribute.Value;

            XAttribute numericIDAttribute = element.Attribute("NumericID");
            if (null == numericIDAttribute)
            {
                return null;
            }
            int numericID = Convert.ToInt32(numericIDAttribute.Value);

            NodeType nodeType = KnownXmlTypes[element.Name.ToString()];

            XAttribute attribute = element.Attribute("ReferenceNode");
            // Only the exact text "True" marks a reference node; "true" or "1" builds an ordinary
            // node.
            if (null != attribute && "True" == attribute.Value)
            {
                node = makeNode(nodeType, fullyQualifiedName, numericID, true);
            }
            else
            {
                node = makeNode(nodeType, fullyQualifiedName, numericID);
            }

            DataLog.DebugFormat("{0}\r\n{1}\r\n{2}\r\n", node.TextID, node.NumericID, node.NodeType);
            return node;
        }

        /// <summary>
        /// Builds one DictionaryObject from an Object, Argument or Method element. It reads the
        /// access mode, Physics and Physicality, picks an ObjectType from the element name or its
        /// TypeID, and constructs the matching subclass. It then applies hex format, physics and
        /// physicality and registers the object in _ObjectDictionary. Exceptions in these steps are
        /// caught and logged, and enumerateNodes skips a null Object and a Method whose object is
        /// null.
        /// </summary>
        private DictionaryObject makeObject(XElement element)
        {
            // Precision value handed to each float-based object built below.
            int floatPrecision = 2;

            DictionaryObject obj = null;
            try
            {

                string fullyQualifiedName = GetLongNodeName(element);
                // TypeID, TextID and NumericID are required; reading .Value of a missing attribute
                // throws, and the catch below turns that into a dropped object.
                string typeIDStr = element.Attribute("TypeID").Value;
                string nameStr = element.Attribute("TextID").Value;
                int numericID = Convert.ToInt32(element.Attribute("NumericID").Value);
                bool isHexFormat = false;
                var hexFormat = element.Attribute("HexFormat");
                if (null != hexFormat)
                {
                    // HexFormat is optional and defaults to false; text that Convert.ToBoolean
                    // cannot read as a boolean throws, and the object is dropped.
                    isHexFormat = Convert.ToBoolean(hexFormat.Value);
                }

                string objectTypeStr = element.Name.ToString();
                string modeStr = "";
                
                var modeAttribute = element.Attribute("Mode");
                if (null != modeAttribute )
                {
                    modeStr = element.Attribute("Mode").Value;
                }
                AccessType accessType;
                // Mode codes map as RW to READ_WRITE, RO to READ_ONLY and C to CONSTANT, and an
                // absent Mode gives NONE; any other text throws.
                switch( modeStr)
                {
                    case "RW":
                        accessType = AccessType.READ_WRITE;
                        break;
                    case "RO":
                        accessType = AccessType.READ_ONLY;
                        break;
                    case "C":
                        accessType = AccessType.CONSTANT;
                        break;
                    case "":
                        accessType = AccessType.NONE;
                        break;
                    default:
                        throw new ArgumentException(string.Format("Unknown AccessType: {0}", modeStr));
                }

                PhysicalType physicalType;
                var attribute = element.Attribute("Physics");
                // An absent Physics attribute means NONE, the same as the text "None"; any text
                // not listed throws, and the object is dropped.
                if (null == attribute)
                {
                    physicalType = PhysicalType.NONE;
                }
                else
                {
                    switch (attribute.Value)
                    {
                        case "None":
                            physicalType = PhysicalType.NONE;
                            break;
                        case "Length":
                            physicalType = PhysicalType.LENGTH;
                            break;
                        case "Area":
                            physicalType = PhysicalType.AREA;
                            break;
                        case "Angle":
                            physicalType = PhysicalType.ANGLE;
                            break;
                        case "Time":
                            physicalType = PhysicalType.TIME;
                            break;
                        case "MicroTime":
                            physicalType = PhysicalType.MICROTIME;
                            break;
                        case "FloatTime":
                            physicalType = PhysicalType.FLOATTIME;
                            break;
                        default:
                            throw new ArgumentException(string.Format("Unknown AccessType: {0}", attribute.Value));
                    }
                }

                PhysicalityType physicality;
                attribute = element.Attribute("Physicality");
                // Physicality follows the same rule: absent or "None" gives NONE, and text not
                // listed throws. An object that uses a new value in the XML cannot be built until
                // that value has a case here.
                if (null == attribute)
                {
                    physicality = PhysicalityType.NONE;
                }
                else
                {
                    switch (attribute.Value)
                    {
                        case "AggregateROIPath":
                            physicality = PhysicalityType.AGGREGATE_ROI_PATH;
                            break;
                        case "AggregateROIShape":
                            physicality = PhysicalityType.AGGREGATE_ROI_SHAPE;
                            break;
                        case "AggregateROIBead":
                            physicality = PhysicalityType.AGGREGATE_ROI_BEAD;
                            break;
                        case "AggregateAnchorPoint":
                            physicality = PhysicalityType.AGGREGATE_ANCHOR_POINT;
                            break;
                        case "AggregateMatch":
                            physicality = PhysicalityType.AGGREGATE_MATCH;
                            break;
                        case "AggregatePattern":
                            physicality = PhysicalityType.AGGREGATE_PATTERN;
                            break;
                        case "AggregateAreas":
                            physicality = PhysicalityType.AGGREGATE_AREAS;
                            break;
                        case "AggregateBlobs":
                            physicality = PhysicalityType.AGGREGATE_BLOBS;
                            break;
                        case "AggregateBarcodes":
                            physicality = PhysicalityType.AGGREGATE_BARCODES;
                            break;
                        case "AggregateLineProfile":
                            physicality = PhysicalityType.AGGREGATE_LINE_PROFILE;
                            break;
                        case "AggregateTransrot":
                            physicality = PhysicalityType.AGGREGATE_TRANSROT;
                            break;
                        case "None":
                            physicality = PhysicalityType.NONE;
                            break;
                        case "ROIPoint":
                            physicality = PhysicalityType.ROI_POINT;
                            break;
                        case "ROIPosition":
                            physicality = PhysicalityType.ROI_POSITION;
                            break;
                        case "ROIShapeWidth":
                            physicality = PhysicalityType.ROI_SHAPE_WIDTH;
                            break;
                        case "ROIShapeHeight":
                            physicality = PhysicalityType.ROI_SHAPE_HEIGHT;
                            break;
                        case "ROIPathWidth":
                            physicality = PhysicalityType.ROI_PATH_WIDTH;
                            break;
                        case "ROIRadius":
                            physicality = PhysicalityType.ROI_RADIUS;
                            break;
                        case "ROIAngle":
                            physicality = PhysicalityType.ROI_ANGLE;
                            break;
                        case "Position":
                            physicality = PhysicalityType.POSITION;
                            break;
                        case "Distance":
                            physicality = PhysicalityType.DISTANCE;
                            break;
                        case "Length":
                            physicality = PhysicalityType.LENGTH;
                            break;
                        case "RawLength":
                            physicality = PhysicalityType.RAW_LENGTH;
                            break;
                        case "Offset":
                            physicality = PhysicalityType.OFFSET;
                            break;
                        case "Perimeter":
                            physicality = PhysicalityType.PERIMETER;
                            break;
                        case "Area":
                            physicality = PhysicalityType.AREA;
                            break;
                        case "Count":
                            physicality = PhysicalityType.COUNT;
                            break;
                        case "Index":
                            physicality = PhysicalityType.INDEX;
                            break;
                        case "AngleAbsolute":
                            physicality = PhysicalityType.ANGLE_ABOSLUTE;
                            break;
                        case "AngleRelative":
                            physicality = PhysicalityType.ANGLE_RELATIVE;
                            break;
                        case "TimeExecution":
                            physicality = PhysicalityType.TIME_EXECUTION;
                            break;
                        case "TimeExposure":
                            physicality = PhysicalityType.TIME_EXPOSURE;
                            break;
                        case "FloatTime":
                            physicality = PhysicalityType.TIME_FLOAT;
                            break;
                        case "AggregateEdges":
                            physicality = PhysicalityType.AGGREGATE_EDGES;
                            break;
                        case "AggregateMeasuredResult":
                            physicality = PhysicalityType.AGGREGATE_MEASURED_RESULT;
                            break;
                        case "AggregateObjects":
                            physicality = PhysicalityType.AGGREGATE_OBJECTS;
                            break;
                        case "NoScaling":
                            physicality = PhysicalityType.NO_SCALING;
                            break;
                        default:
                            throw new ArgumentException(string.Format("Unknown Physicality: {0}", attribute.Value));
                    }
                }

                // The KnownXmlTypes lookup throws for an element name it does not list, and the
                // catch below handles it like any other failure.
                NodeType nodeType = KnownXmlTypes[objectTypeStr];

                // Of the names KnownXmlTypes lists, only Object, Argument and Method may become
                // objects here; Base elements go through makeBaseObject.
                if (element.Name.ToString() != "Object" && element.Name.ToString() != "Argument" && element.Name.ToString() != "Method" )
                    throw new ArgumentException(string.Format("Cannot create object from: {0}", element.Name.ToString()));

                ObjectType obType;
                EnumerationSet enumSet = null;

                // A Method element becomes METHOD whatever its TypeID. Otherwise TypeID is tried
                // against VCITypes, and text not found there is taken as the name of an
                // enumeration from Definitions: TypeID "Colour" with a registered set "Colour"
                // yields an EnumerationObject over that set.
                if (element.Name.ToString() == "Method")
                    obType = ObjectType.METHOD;
                else if (VCITypes.ContainsKey(typeIDStr))
                    obType = VCITypes[typeIDStr];
                else
                {
                    // The enumeration set is looked up by its string key; a null result means no
                    // such set was parsed, and the object fails as an unknown type.
                    enumSet = _EnumerationSetDictionary.Item(typeIDStr);
                    if (enumSet == null)
                        throw new ArgumentException(string.Format("Unknown type: {0}", typeIDStr));
                    else
                        obType = ObjectType.ENUMERATION;
                }
                // Each ObjectType gets its own subclass; the numeric scalar and list types get the
                // full range of their underlying type, and the scalars start at 0.
                switch (obType)
                {
                    // simple types
                    case ObjectType.BOOLEAN:
                        obj = new BooleanObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, true); // new bool(); 
                        break;
                    case ObjectType.STRING:
                        // String and string-list objects get fixed Integer32Range bounds, 0 to
                        // 30000 for a string and 0 to 30 twice for a list, and a string starts
                        // empty.
                        obj = new StringObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new Integer32Range(0, 30000), "");
                        break;
                    case ObjectType.STRING_LIST:
                        obj = new StringListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new Integer32Range(0, 30), new Integer32Range(0, 30));
                        break;
                    case ObjectType.FLOAT:
                        obj = new FloatObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new FloatRange(Single.MinValue, Single.MaxValue), 0.0F, floatPrecision);
                        break;
                    case ObjectType.FLOAT_RANGE:
                        // The range objects, like several aggregate types further down, take their
                        // layout from TypeDefsDictionary by type name, so they rely on the Types
                        // section defining that name; what a missing name yields depends on
                        // MultiKeyDictionary's indexer.
                        obj = new FloatRangeObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new FloatRange(Single.MinValue, Single.MaxValue), floatPrecision, TypeDefsDictionary["FloatRange"]);
                        break;
                    case ObjectType.FLOAT_LIST:
                        obj = new FloatListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new FloatRange(Single.MinValue, Single.MaxValue), floatPrecision);
                        break;
                    case ObjectType.INTEGER16:
                        obj = new Integer16Object(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new Integer16Range(Int16.MinValue, Int16.MaxValue), 0);
                        break;
                    case ObjectType.INTEGER32:
                        obj = new Integer32Object(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new Integer32Range(Int32.MinValue, Int32.MaxValue), 0);
                        break;
                    case ObjectType.INTEGER32_RANGE:
                        obj = new Integer32RangeObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new Integer32Range(Int32.MinValue, Int32.MaxValue), TypeDefsDictionary["Integer32Range"]);
                        break;
                    case ObjectType.INTEGER32_LIST:
                        obj = new Integer32ListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new Integer32Range(Int32.MinValue, Int32.MaxValue));
                        break;
                    case ObjectType.FLOAT_POINT_LIST:
                        obj = new FloatPointListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new FloatRange(Single.MinValue, Single.MaxValue), floatPrecision);
                        break;
                    case ObjectType.UINT16:
                        obj = new Uint16Object(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new Uint16Range(0, ushort.MaxValue), 0);
                        break;
                    case ObjectType.UINT32:
                        obj = new Uint32Object(accessType, fullyQualifiedName, numericID, RESOURCE_ID, new Uint32Range(0, uint.MaxValue), 0);
                        break;

                    // complex/aggregated values
                    case ObjectType.BCR_DATA:
                        // BCR_DATA, BITMAP, BOX_ROI, FLOAT_X_Y_POINT, NODE_REFERENCE_LIST,
                        // MATCH_POINT and INSPECTION_INFO all become a NullObject, which is still
                        // registered under its ID and name.
                        obj = new NullObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.BCR_RESULT_ARRAY:
                        obj = new BCRResultArrayObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, TypeDefsDictionary["BCRResultArray"]);
                        break;
                    case ObjectType.XML_FILE:
                        // XML_FILE and FILE both build an XMLFileObject.
                        obj = new XMLFileObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.BITMAP:
                        obj = new NullObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;

                    // additional (v2.0.0+) types
                    case ObjectType.ROI2D:
                        obj = new ROI2DObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.ROI2D_LIST:
                        obj = new ROI2DListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.BEAD_ROI:
                        obj = new BeadRoiObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.PATH_ROI:
                        obj = new PathROIObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.BOX_ROI:
                        obj = new NullObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.FLOAT_X_Y_POINT:
                        obj = new NullObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.XYSTATUS_LIST:
                        obj = new XYStatusListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.NODE_REFERENCE:
                        obj = new NodeReferenceObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.NODE_REFERENCE_LIST:
                        obj = new NullObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.OPERAND:
                        obj = new OperandObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.OPERAND_LIST:
                        obj = new OperandListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.METHOD:
                        // Only a Method element reaches this case, since no VCITypes entry maps to
                        // METHOD.
                        obj = new CommandObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.HISTOGRAM:
                        obj = new HistogramObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.TRANSROT:
                        obj = new TransrotObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, TypeDefsDictionary["Transrot"]);
                        break;
                    case ObjectType.ANCHOR_POINT:
                        obj = new AnchorPointObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, TypeDefsDictionary["AnchorPoint"]);
                        break;
                    case ObjectType.EDGE_LIST:
                        obj = new EdgeListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, TypeDefsDictionary["EdgeList"]);
                        break;
                    case ObjectType.OBJECT_LIST:
                        obj = new ObjectListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, TypeDefsDictionary["ObjectList"]);
                        break;
                    case ObjectType.AREA_RESULT:
                        obj = new AreaResultObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, TypeDefsDictionary["AreaResult"]);
                        break;
                    case ObjectType.MEASURE_RESULT:
                        obj = new MeasureResultObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, TypeDefsDictionary["MeasureResult"]);
                        break;
                    case ObjectType.VECTOR_ANNOTATION:
                        obj = new VectorAnnotationObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.PIXEL_ANNOTATION:
                        obj = new PixelAnnotationObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.TIMESTAMP:
                        obj = new TimeStampObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.ENUM_LIST:
                        {
                            // ENUM_LIST needs an EnumTypeID attribute naming an enumeration set;
                            // without that attribute .Value throws and the object is dropped.
                            string enumTypeIDStr = element.Attribute("EnumTypeID").Value;
                            obj = new EnumListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, _EnumerationSetDictionary.Item(enumTypeIDStr));
                        }
                        break;
                    case ObjectType.ENUMERATION:
                        // enumSet holds the set found by TypeID above when the TypeID was not in
                        // VCITypes.
                        obj = new EnumerationObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, enumSet);
                        break;
                    case ObjectType.FILE:
                        obj = new XMLFileObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.GENERIC_REFERENCE_LIST:
                        obj = new GenericReferenceListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.GENERIC_REFERENCE:
                        obj = new GenericReferenceObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;

                    // additional (v2.1.0+) types
                    case ObjectType.MATCH_POINT_LIST:
                        obj = new MatchPointListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, TypeDefsDictionary["MatchPointList"]);
                        break;
                    case ObjectType.MATCH_POINT:
                        obj = new NullObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.INSPECTION_EVENT_LIST:
                        {
                            // Reads its enumeration set through EnumTypeID in the same way as
                            // ENUM_LIST.
                            string enumTypeIDStr = element.Attribute("EnumTypeID").Value;
                            obj = new InspectionEventListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, _EnumerationSetDictionary.Item(enumTypeIDStr));
                        }
                        break;
                    case ObjectType.INSPECTION_INFO:
                        obj = new NullObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.INSPECTION_INFO_LIST:
                        obj = new InspectionInfoListObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.BYTE_ARRAY:
                        obj = new ByteArrayObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.FEATURE_FIND_TARGET:
                        obj = new FeatureFindTargetObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.INTEGER32_STATISTICS:
                        {
                            // Scale is optional and passed on as text; without it "DEC" is used.
                            XAttribute scaleAttribute = element.Attribute("Scale");

                            if(scaleAttribute != null)
                            {
                                obj = new Int32StatisticsObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, element.Attribute("Scale").Value);
                            }
                            else
                            {
                                obj = new Int32StatisticsObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, "DEC");
                            }
                        }
                        break;
                    case ObjectType.FLOAT_STATISTICS:
                        {
                            // Same Scale handling as the Integer32 statistics case, defaulting to
                            // "DEC".
                            XAttribute scaleAttribute = element.Attribute("Scale");

                            if(scaleAttribute != null)
                            {
                                obj = new FloatStatisticsObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, element.Attribute("Scale").Value);
                            }
                            else
                            {
                                obj = new FloatStatisticsObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID, "DEC");
                            }

                        }
                        break;

                    // additional (v2.2.0+) types
                    case ObjectType.MEASURE_OPERAND:
                        obj = new MeasureOperandObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    case ObjectType.DIO_DEFINITION:
                        obj = new DIO_DefinitionObject(accessType, fullyQualifiedName, numericID, RESOURCE_ID);
                        break;
                    // An ObjectType from VCITypes with no case here, such as BCR_RESULT, is logged
                    // and leaves obj null, so nothing is registered and null is returned.
                    default:
                        Log.ErrorFormat("Unknown VCI type: {0}", obType);
                        break;
                }
                // Hex format, physics and physicality are applied to whichever subclass was built,
                // and only then is the object registered under its numeric ID and dotted name.
                if (null != obj)
                {
                    obj.IsHexFormat = isHexFormat;
                    obj.PhysicalType = physicalType;
                    obj.Physicality = physicality;
                    _ObjectDictionary.Add(numericID, fullyQualifiedName, obj);
                    DataLog.DebugFormat("{0}\r\n{1}\r\n{2}\r\n", fullyQualifiedName, numericID, obj.ObjectType);
                }
            }
            catch (Exception err)
            {
                // Failures are logged by message and not rethrown; obj stays null unless the
                // exception came after the object was built.
                Log.ErrorFormat("Exception: Unable to make object, returning null\r\n{0}", err.Message);
            }

            return obj;
        }

        /// <summary>
        /// Builds a BaseTypeObject for a Base element, named by its dotted path, with
        /// AccessType.NONE and zero numeric and resource IDs. Unlike makeObject, it does not
        /// register the result in _ObjectDictionary. A missing TextID, a name not in KnownXmlTypes
        /// or an element other than Base is logged and gives null.
        /// </summary>
        private DictionaryObject makeBaseObject(XElement element)
        {
            DictionaryObject obj = null;
            try
            {
                string fullyQualifiedName = GetLongNodeName(element);
                string nameStr = element.Attribute("TextID").Value;
                string objectTypeStr = element.Name.ToString();
                NodeType nodeType = KnownXmlTypes[objectTypeStr];

                if (element.Name.ToString() != "Base")
                    throw new ArgumentException(string.Format("Cannot create base object from: {0}", element.Name.ToString()));

                obj = new BaseTypeObject(AccessType.NONE, fullyQualifiedName, 0, 0);
            }
            catch (Exception err)
            {
                Log.ErrorFormat("Exception: Unable to make object, returning null\r\n{0}", err.Message);
            }

            return obj;
        }

        /// <summary>
        /// Walks a set of sibling elements, dispatching on element name, and recurses to build the
        /// tree under parentNode. Objects and Arguments are added to the parent as objects, a
        /// Method becomes a command object plus a node for its arguments, an Arguments wrapper is
        /// flattened into the current parent, and a Node becomes a sub-node whose children are
        /// walked in turn. Any other element name throws, which stops the whole parse.
        /// </summary>
        private void enumerateNodes(IEnumerable<XElement> elements, Node parentNode)
        {
            string xmlType = "";

            foreach (XElement element in elements)
            {
                xmlType = element.Name.ToString();
                if (xmlType == "Object")
                {
                    DictionaryObject obj = makeObject(element);
                    // A null object from a failure in makeObject is not added.
                    if (null != obj)
                    { 
                        parentNode.AddObject(obj);
                    }
                }
                else if (xmlType == "Argument")
                { 
                    parentNode.AddObject(makeObject(element));
                }
                else if (xmlType == "Method")
                {
                    // A Method yields both a Node, which gathers its Arguments, and a command
                    // object on the parent. The Node's objects then become the command's
                    // SubObjects. A Method whose node or object can't be made is left out, as
                    // a bad Object is.
                    Node tempNode = makeNode(element);
                    // The Method's node is not added to parentNode's sub-nodes; it is kept in
                    // _NodeDictionary, and its objects reach the parent only through the command's
                    // SubObjects.
                    DictionaryObject tempObj = makeObject(element);
                    if (null != tempNode && null != tempObj)
                    {
                        parentNode.AddObject(tempObj);
                        // Arguments are walked with the Method's node as parent before SubObjects
                        // is read from it, so the command receives every argument that was built.
                        enumerateNodes(element.Elements("Arguments"), tempNode);
                        tempObj.SubObjects = tempNode.Objects;
                    }
                }
                else if (xmlType == "Arguments")
                {
                    // An Arguments wrapper creates no node of its own; its Argument children go
                    // straight to the node passed in, which for the Method branch above is the
                    // Method's node.
                    enumerateNodes(element.Elements("Argument"), parentNode);
                }
                else if (xmlType == "Node")
                {
                    Node newNode = makeNode(element);
                    if (null != newNode)
                    {
                        parentNode.AddSubNode(newNode);
                        // Children are walked grouped by kind, sub-Nodes first and then Objects,
                        // Methods and Base elements, so objects are added in that order rather
                        // than in document order, and child elements with any other name are not
                        // visited.
                        enumerateNodes(element.Elements("Node"), newNode);
                        enumerateNodes(element.Elements("Object"), newNode);
                        enumerateNodes(element.Elements("Method"), newNode);
                        enumerateNodes(element.Elements("Base"), newNode);
                    }
                }
                else if (xmlType == "Base")
                {
                    // Base objects are added to the parent, but because makeBaseObject does not
                    // register them they are absent from _ObjectDictionary.
                    parentNode.AddObject(makeBaseObject(element));
                }
                else
                {
                    // An unknown name is logged and thrown as a plain Exception, which ends the
                    // parse.
                    string log = string.Format("Unknown XML element:{0}", xmlType);
                    Log.Error(log);
                    throw new Exception(log);
                }
            }
        }
        #endregion Node and Object Construction

        #region type converters

        /// <summary>
        /// Maps the XML element names the tree may contain to NodeType. Lookups use the indexer, so
        /// a name missing here throws KeyNotFoundException in makeNode, makeObject and
        /// makeBaseObject; keys are compared case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, NodeType> KnownXmlTypes = new Dictionary<string, NodeType>
        {
            {"Argument", NodeType.Argument},
            {"Arguments", NodeType.Arguments},
            {"Method", NodeType.Method},
            {"Node", NodeType.Node},
            {"Object", NodeType.Object},
            {"ObjectModel", NodeType.ObjectModel},
            {"Base", NodeType.Base},
        };

        // This dictionary is keyed off the element text, the values is the enum type
        private static readonly Dictionary<string, ObjectType> VCITypes = new Dictionary<string, ObjectType>
        {
            { "Enumeration", ObjectType.ENUMERATION },
            { "Boolean", ObjectType.BOOLEAN },
            { "Integer16", ObjectType.INTEGER16 },
            { "Integer32", ObjectType.INTEGER32 },
            { "Float", ObjectType.FLOAT },
            { "String", ObjectType.STRING },
            { "TimeStamp", ObjectType.TIMESTAMP },
            { "File", ObjectType.XML_FILE },
            { "Bitmap", ObjectType.BITMAP },
            { "BCRData", ObjectType.BCR_DATA},
            { "BCRResult", ObjectType.BCR_RESULT},
            { "BCRResultArray", ObjectType.BCR_RESULT_ARRAY},
            { "EnumList", ObjectType.ENUM_LIST },
            { "VectorAnnotation", ObjectType.VECTOR_ANNOTATION },
            { "PixelAnnotation", ObjectType.PIXEL_ANNOTATION},
            { "ROI2D", ObjectType.ROI2D },
            { "ROI2DList", ObjectType.ROI2D_LIST },
            { "Histogram", ObjectType.HISTOGRAM },
            { "AreaResult", ObjectType.AREA_RESULT },

            // Additional 2.0 Protocol Support
            { "StringList", ObjectType.STRING_LIST },
            { "FloatList", ObjectType.FLOAT_LIST },
            { "Integer32List", ObjectType.INTEGER32_LIST },
            { "Integer32Range", ObjectType.INTEGER32_RANGE },
            { "FloatRange", ObjectType.FLOAT_RANGE },
            { "ByteArray", ObjectType.BYTE_ARRAY },
            { "InspectionEventList", ObjectType.INSPECTION_EVENT_LIST },
            { "FeatureFindTarget", ObjectType.FEATURE_FIND_TARGET},
            { "Int32Statistics", ObjectType.INTEGER32_STATISTICS },
            { "FloatStatistics", ObjectType.FLOAT_STATISTICS},

            // Additional 2.1 Protocol Support
            { "MatchPointList", ObjectType.MATCH_POINT_LIST },
            { "MatchPoint", ObjectType.MATCH_POINT },
            { "InspectionInfo", ObjectType.INSPECTION_INFO },
            { "InspectionInfoList", ObjectType.INSPECTION_INFO_LIST },
            { "FloatXYPoint", ObjectType.FLOAT_X_Y_POINT },
            { "FloatPointList", ObjectType.FLOAT_POINT_LIST },
            { "BeadROI", ObjectType.BEAD_ROI },
            { "BoxROI", ObjectType.BOX_ROI },
            { "PathROI", ObjectType.PATH_ROI },
            { "Transrot", ObjectType.TRANSROT },
            { "AnchorPoint", ObjectType.ANCHOR_POINT },

            // Additional 2.1 Aggregate Support
            { "NodeReference", ObjectType.NODE_REFERENCE },
            { "NodeReferenceList", ObjectType.NODE_REFERENCE_LIST },
            { "Operand", ObjectType.OPERAND },
            { "OperandList", ObjectType.OPERAND_LIST },
            { "EdgeList", ObjectType.EDGE_LIST },
            { "ObjectList", ObjectType.OBJECT_LIST },
            { "XYStatusList", ObjectType.XYSTATUS_LIST },
            { "MeasureResult", ObjectType.MEASURE_RESULT },
            { "MeasureOperand", ObjectType.MEASURE_OPERAND },
            { "DIO_Definition", ObjectType.DIO_DEFINITION },

            // Additional 2.1 Protocol Support
            { "Uint16", ObjectType.UINT16},
            { "Uint32", ObjectType.UINT32},
               
            // Generic reference types
            { "GenericReferenceList", ObjectType.GENERIC_REFERENCE_LIST },
            { "GenericReference", ObjectType.GENERIC_REFERENCE },
            
        };

        /// <summary>
        /// Maps an ObjectType back to its TypeID text, the reverse direction of VCITypes; the
        /// indexer throws for an ObjectType that is not listed.
        /// </summary>
        static readonly Dictionary<ObjectType, string> VCITypeStrings = new Dictionary<ObjectType, string>
        {
            { ObjectType.ENUMERATION, "Enumeration" },
            { ObjectType.BOOLEAN, "Boolean" },
            { ObjectType.INTEGER16, "Integer16" },
            { ObjectType.INTEGER32, "Integer32" },
            { ObjectType.FLOAT, "Float" },
            { ObjectType.STRING, "String" },
            { ObjectType.TIMESTAMP, "TimeStamp" },
            { ObjectType.XML_FILE, "File" },
            { ObjectType.BITMAP, "Bitmap" },
            { ObjectType.BCR_DATA, "BCRData"},
            { ObjectType.BCR_RESULT, "BCRResult"},
            { ObjectType.BCR_RESULT_ARRAY, "BCRResultArray"},
            { ObjectType.ENUM_LIST, "EnumList" },
            { ObjectType.VECTOR_ANNOTATION, "VectorAnnotation" },
            { ObjectType.PIXEL_ANNOTATION, "PixelAnnotation"},
            { ObjectType.ROI2D, "ROI2D" },
            { ObjectType.ROI2D_LIST, "ROI2D" },
            { ObjectType.HISTOGRAM, "Histogram" },
            { ObjectType.AREA_RESULT, "AreaResult" },

            // Additional 2.0 Protocol Support
            { ObjectType.STRING_LIST, "StringList" },
            { ObjectType.FLOAT_LIST, "FloatList" },
            { ObjectType.INTEGER32_LIST, "Integer32List" },
            { ObjectType.INTEGER32_RANGE, "Integer32Range" },
            { ObjectType.FLOAT_RANGE, "FloatRange" },
            { ObjectType.BYTE_ARRAY, "ByteArray" },
            { ObjectType.FEATURE_FIND_TARGET, "FeatureFindTarget"},
            { ObjectType.INTEGER32_STATISTICS, "Int32Statistics"},
            { ObjectType.FLOAT_STATISTICS, "FloatStatistics"},

            // Additional 2.1 Protocol Support
            { ObjectType.MATCH_POINT_LIST, "MatchPointList" },
            { ObjectType.MATCH_POINT, "MatchPoint" },
            { ObjectType.INSPECTION_INFO, "InspectionInfo" },
            { ObjectType.INSPECTION_INFO_LIST, "InspectionInfoList" },
            { ObjectType.FLOAT_X_Y_POINT, "FloatXYPoint" },
            { ObjectType.FLOAT_POINT_LIST, "FloatPointList" },
            { ObjectType.BEAD_ROI, "BeadROI" },
            { ObjectType.BOX_ROI, "BoxROI" },
            { ObjectType.PATH_ROI, "PathROI" },
            { ObjectType.TRANSROT, "Transrot" },
            { ObjectType.ANCHOR_POINT, "AnchorPoint" },
            
            // Additional 2.1 Aggregate Support
            { ObjectType.NODE_REFERENCE, "NodeReference" },
            { ObjectType.NODE_REFERENCE_LIST, "NodeReferenceList" },
            { ObjectType.OPERAND, "Operand" },
            { ObjectType.OPERAND_LIST, "OperandList" },
            { ObjectType.EDGE_LIST, "EdgeList" },
            { ObjectType.OBJECT_LIST, "ObjectList" },
            { ObjectType.XYSTATUS_LIST, "XYStatusList" },
            { ObjectType.MEASURE_RESULT, "MeasureResult" },
            { ObjectType.MEASURE_OPERAND, "MeasureOperand" },
            { ObjectType.DIO_DEFINITION, "DIO_Definition" },

            // Additional 2.1 Protocol Support
            { ObjectType.UINT16, "Uint16"},
            { ObjectType.UINT32, "Uint32"},
               
            // some newly renamed Generic types in VCI
            { ObjectType.GENERIC_REFERENCE_LIST, "GenericReferenceList" },
            { ObjectType.GENERIC_REFERENCE, "GenericReference" },
            
        };

        #endregion
    }
}
