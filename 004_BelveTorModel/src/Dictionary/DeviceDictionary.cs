/*
 * Holds one parsed device dictionary: the source text it came from, four lookup tables
 * (enumeration sets, objects, nodes and type definitions) that take a numeric or a text ID, and
 * the tree rooted at the node keyed "Sensor". The tables are built elsewhere and passed to the
 * constructor. The constructor also hashes the source text into UniqueID, so two dictionaries
 * built from identical text report the same ID. The getters pass lookups straight through to the
 * tables, and only GetObject(int) catches a failed lookup. Node.AddObject checks every object
 * against the static SupportedObjectTypes list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// The BufferDictionary class. This class is a container for all types defined in the VIS-S BufferDictionary.
    /// </summary>
    public class DeviceDictionary
    {
        /// <summary>
        /// Kept verbatim; UniqueID is derived from exactly this text, so even a whitespace change
        /// gives a different ID.
        /// </summary>
        private readonly       string                          _DictionarySourceText;
        private readonly       string                          _UniqueID;
        private readonly       Node                            _RootNode;

        /// <summary>
        /// Each table takes an int or a string key. The constructor stores the caller's instances,
        /// so changes the caller makes to them later are visible here.
        /// </summary>
        private MultiKeyDictionary<int, string, EnumerationSet>    _EnumerationSetDictionary;
        private MultiKeyDictionary<int, string, DictionaryObject>  _ObjectDictionary;
        private MultiKeyDictionary<int, string, Node>              _NodeDictionary;
        /// <summary>
        /// Maps a type's ID or name to its own two-key table of strings; GetTypeDef returns that
        /// inner table itself.
        /// </summary>
        private MultiKeyDictionary<int, string, MultiKeyDictionary<int, string, string>> _TypeDefsDictionary;

        #region Properties

        public Node RootNode
        {
            get { return _RootNode; }
        }

        /// <summary>
        /// Object types a Node accepts: Node.AddObject throws for any DictionaryObject whose
        /// ObjectType is absent here. Membership is tested with List.Contains, which scans these
        /// entries one by one.
        /// </summary>
        private static readonly List<ObjectType> _SupportedTypes = new List<ObjectType>
        {
            ObjectType.BOOLEAN,
            ObjectType.INTEGER16,
            ObjectType.INTEGER32,
            ObjectType.DOUBLE,
            ObjectType.FLOAT,
            ObjectType.STRING,
            ObjectType.STRING_LIST,
            ObjectType.ENUMERATION,
            ObjectType.DOUBLE_RANGE,
            ObjectType.FLOAT_RANGE,
            ObjectType.ROI,
            ObjectType.ENUM_LIST,
            ObjectType.VECTOR_ANNOTATION,
            ObjectType.BCR_RESULT,
            ObjectType.BCR_RESULT_ARRAY,
            ObjectType.NULL,
            ObjectType.METHOD,
            ObjectType.ROI2D,
            ObjectType.ROI2D_LIST,
            ObjectType.PIXEL_ANNOTATION,
            ObjectType.INTEGER32_RANGE,
            ObjectType.HISTOGRAM,
            ObjectType.AREA_RESULT,
            ObjectType.FLOAT_LIST,
            ObjectType.INTEGER32_LIST,
            ObjectType.BYTE_ARRAY,
            ObjectType.INSPECTION_EVENT_LIST,
            ObjectType.FEATURE_FIND_TARGET,
            ObjectType.FLOAT_STATISTICS,
            ObjectType.INT32_STATISTICS,
            ObjectType.MATCH_POINT_LIST,
            ObjectType.MATCH_POINT,
            ObjectType.INSPECTION_INFO,
            ObjectType.INSPECTION_INFO_LIST,
            ObjectType.FLOAT_X_Y_POINT,
            ObjectType.BEAD_ROI,
            ObjectType.BOX_ROI,
            ObjectType.PATH_ROI,
            ObjectType.TRANSROT,
            ObjectType.ANCHOR_POINT,
            ObjectType.NODE_REFERENCE,
            ObjectType.NODE_REFERENCE_LIST,
            ObjectType.OPERAND,
            ObjectType.OPERAND_LIST,
            ObjectType.FLOAT_POINT_LIST,
            ObjectType.BASE,
            ObjectType.EDGE_LIST,
            ObjectType.OBJECT_LIST,
            ObjectType.XYSTATUS_LIST,
            ObjectType.MEASURE_RESULT,
            ObjectType.MEASURE_OPERAND,
            ObjectType.DIO_DEFINITION,
            ObjectType.XML_FILE,
            ObjectType.TIMESTAMP,
	        ObjectType.UINT16,
            ObjectType.UINT32,
            ObjectType.GENERIC_REFERENCE_LIST,
            ObjectType.GENERIC_REFERENCE,
        };

        /// <summary>
        /// Returns the shared static list itself, so an Add or Remove on it changes what every
        /// Node.AddObject accepts from then on.
        /// </summary>
        public static List<ObjectType> SupportedObjectTypes
        {
            get { return _SupportedTypes; }
        }

        #endregion Properties

        #region Getters
        public string DictionarySourceText
        {
            get { return _DictionarySourceText; }
        }

        public string UniqueID
        {
            get { return _UniqueID; }
        }

        public MultiKeyDictionary<int, string, string> GetTypeDef(int TypeId)
        {
            return _TypeDefsDictionary[TypeId];
        }

        public MultiKeyDictionary<int, string, string> GetTypeDef(string TypeName)
        {
            return _TypeDefsDictionary[TypeName];
        }
        public Node GetNode(int numericID)
        {
            return _NodeDictionary[numericID];
        }
        public Node GetNode(string textID)
        {
            return _NodeDictionary[textID];
        }

        /// <summary>
        /// Unlike the other getters, this one catches any exception from the lookup. It logs the ID
        /// and the exception message through log4net and returns null, so callers check for null
        /// instead of catching.
        /// </summary>
        public DictionaryObject GetObject(int numericID)
        {
            try
            {
                return _ObjectDictionary[numericID];
            }
            catch (Exception ex)
            {
                var Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                string message = string.Format("DeviceDictionary.GetObject: numericID={0} {1} ", numericID, ex.Message);
                Log.Error(message);

                return null;
            }
        }

        public DictionaryObject GetObject(string textID)
        {
            return _ObjectDictionary[textID];
        }

        public EnumerationSet GetEnumerationSet(int numericID)
        {
            return _EnumerationSetDictionary[numericID];
        }

        public EnumerationSet GetEnumerationSet(string textID)
        {
            return _EnumerationSetDictionary[textID];
        }
        #endregion getters

        public DeviceDictionary(
            string dictionarySourceText, 
            MultiKeyDictionary<int, string, EnumerationSet>   enumerationSetDictionary,
            MultiKeyDictionary<int, string, DictionaryObject> objectDictionary,
            MultiKeyDictionary<int, string, Node>             nodeDictionary,
            MultiKeyDictionary<int, string, MultiKeyDictionary<int, string, string>> typeDefsDictionary)
        {
            _DictionarySourceText   = dictionarySourceText;
            _EnumerationSetDictionary = enumerationSetDictionary;
            _ObjectDictionary       = objectDictionary;
            _NodeDictionary         = nodeDictionary;
            _TypeDefsDictionary     = typeDefsDictionary;
            // Requires a node whose text key is "Sensor". RootNode is fixed here and does not
            // follow later changes to nodeDictionary.
            _RootNode               = nodeDictionary["Sensor"];
            using (MD5 md5 = MD5.Create())
            {
                // MD5 hashes the UTF-8 bytes of the text into 16 bytes; a null source text makes
                // GetBytes throw ArgumentNullException, so construction fails.
                byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(dictionarySourceText));
                // BitConverter.ToString writes uppercase hex pairs joined by dashes, such as
                // "0A-1B-...". Removing the dashes leaves a 32-character hex string.
                _UniqueID = BitConverter.ToString(bytes).Replace("-", "");
            }
        }
    }
}
