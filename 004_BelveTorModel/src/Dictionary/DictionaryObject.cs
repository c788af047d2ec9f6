/*
 * Models the entries of a device data dictionary. DictionaryObject holds an entry's identity:
 * object type, access type, text ID, numeric ID and resource ID. It also holds mutable physical
 * attributes, child objects and an optional typedef table. Each subclass fixes the ObjectType it
 * passes to the base constructor and may add an allowed range, a default value, a precision, a
 * scale or an enumeration set. ToString(BinaryReader) lets the scalar and reference subclasses
 * read their value from a binary stream, which moves the stream forward; the other subclasses read
 * nothing. Enumerations live in EnumerationSet, which indexes EnumerationEntry values by number
 * and by text through MultiKeyDictionary, a class that keeps three Dictionary maps in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// Base class for every dictionary entry. Its identity fields are fixed once the constructor
    /// has checked the text ID. PhysicalType, Physicality, IsHexFormat and SubObjects can be
    /// changed later by any caller.
    /// </summary>
    public class DictionaryObject
    {

        /// <summary>
        /// These identity fields are readonly, so an entry's type, access, IDs and resource ID
        /// cannot change after construction.
        /// </summary>
        private readonly ObjectType _ObjectType;
        private readonly AccessType _AccessType;
        /// <summary>
        /// Physical type and physicality are not readonly. They start as NONE and are changed only
        /// through their public setters.
        /// </summary>
        private PhysicalType _PhysicalType;
        private PhysicalityType _Physicality;
        private readonly string _TextID;
        private readonly Int32 _NumericID;
        private readonly Int32 _ResourceID;

        /// <summary>
        /// Defaults to false, and nothing in this class reads it. It only carries a formatting
        /// choice made by a caller.
        /// </summary>
        private Boolean _isHexFormat;

        /// <summary>
        /// Starts as an empty list. The setter swaps in the caller's list by reference, so a caller
        /// could also set it to null.
        /// </summary>
        private List<DictionaryObject> _SubObjects = new List<DictionaryObject>();
        public List<DictionaryObject> SubObjects
        {
            get { return _SubObjects; }
            set { _SubObjects = value; }
        }

        // holds typedef information
        private MultiKeyDictionary<int, string, string> _typeDefs;
        /// <summary>
        /// The setter is protected, so only subclass constructors assign the table. For every other
        /// type the field keeps its default of null, because the base constructor never sets it.
        /// </summary>
        public MultiKeyDictionary<int, string, string> TypeDefs
        {
            get { return _typeDefs; }
            protected set { _typeDefs = value; }
        }
        
        public DictionaryObject(
            ObjectType objectType,
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID)
        {
            // The text ID must be non-null and non-empty. A whitespace-only ID passes both checks.
            if (textID == null)
            {
                throw new ArgumentNullException("textID");
            }
            else if (textID.Length <= 0)
            {
                // The exception's parameter name is the literal text "textID.Length", not a
                // parameter of this constructor.
                throw new ArgumentOutOfRangeException("textID.Length");
            }


            _ObjectType = objectType;
            _AccessType = accessType;
            _TextID = textID;
            _NumericID = numericID;
            _ResourceID = resourceID;
            // Physical attributes start as NONE, whatever kind of object the subclass is.
            _PhysicalType = PhysicalType.NONE;
            _Physicality = PhysicalityType.NONE;
        }      



        #region Public Properties
        public ObjectType ObjectType
        {
            get { return _ObjectType; }
        }
        public AccessType AccessType
        {
            get { return _AccessType; }
        }
        public PhysicalityType Physicality
        {
            get { return _Physicality; }
            set { _Physicality = value; }
        }
        public PhysicalType PhysicalType
        {
            get { return _PhysicalType; }
            set { _PhysicalType = value; }
        }
        public String TextID
        {
            get { return _TextID; }
        }
        public String ShortTextID
        {
            get
            {
                // Returns the part after the last dot. For example, "Sensor.Inspection.Exposure"
                // gives "Exposure", and an ID with no dots comes back whole, as the only element
                // of the split.
                string[] textID = _TextID.Split('.');
                if(textID.Length > 0)
                    return textID[textID.Length-1];

                return _TextID;
            }
        }
        public Int32 NumericID
        {
            get { return _NumericID; }
        }
        public Int32 ResourceID
        {
            get { return _ResourceID; }
        }

        public Boolean IsHexFormat
        {
            get { return _isHexFormat; }
            set {_isHexFormat = value;}
        }

        #endregion // Public Properties

        // some things don't know their full value without querying the feature they contain
        // everything else will just return an empty string
        public virtual string ToString(BinaryReader reader)
        {
            // Reads nothing, so the reader's position is left where it was. Subclasses that read a
            // value move it forward by that value's size, and a caller reading several values in a
            // row has to know which kind does which.
            return "";
        }
    }



    /// <summary>
    /// Definition entry with the fixed type DIO_DEFINITION and no added data.
    /// </summary>
    public class DIO_DefinitionObject: DictionaryObject
    {
        public DIO_DefinitionObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID) :
            base(ObjectType.DIO_DEFINITION, accessType, textID, numericID, resourceID)
        {
        }

        /// <summary>
        /// Builds a placeholder with the text "Empty", IDs of 0 and AccessType.NONE. The non-empty
        /// text passes the base constructor's check.
        /// </summary>
        public DIO_DefinitionObject():
            base(ObjectType.DIO_DEFINITION, AccessType.NONE, "Empty", 0, 0)
        {
        }


        /// <summary>
        /// Delegates to the base, so it returns an empty string and does not move the reader.
        /// </summary>
        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
    
    /// <summary>
    /// Edge list entry. Its only added data is the typedef table it is given.
    /// </summary>
    public class EdgeListObject : DictionaryObject
    {
        public EdgeListObject(AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            MultiKeyDictionary<int, string, string> typeDefs) :
            base(ObjectType.EDGE_LIST, accessType, textID, numericID, resourceID)
        {
            // Set through the protected setter once the base constructor has run. A null argument
            // leaves TypeDefs null.
            TypeDefs = typeDefs;
        }
    }
     

    /// <summary>
    /// One number–text pair of an enumeration. It records the TextID of the set that owns it. All
    /// three fields can be set later, and equality compares all three by value.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ParentTextID}:{TextID}-{NumericID}")]
    public class EnumerationEntry:
        BelveTor.Model.Values.ILanguageResource
        
    {
        int _numericId;

        
        string _textId;
        string _parentTextId;

        /// <summary>
        /// Every member except ENUM_VALID is a distinct single bit, so they can be combined with
        /// bitwise OR. For example, INVALID | DISABLED gives 0x03, and ENUM_VALID (0) means no bits
        /// are set.
        /// </summary>
        public enum ENUM_BITS
        {
            ENUM_VALID = 0x00,
            ENUM_INVALID = 0x01,
            ENUM_DISABLED = 0x02,
            ENUM_OMITTED = 0x04,
            ENUM_DEPENDENT= 0x08
        }

        /// <summary>
        /// EnumerationSet passes its own TextID as parentTextId, which ties each entry to its set.
        /// </summary>
        public EnumerationEntry(int number, string text, string parentTextId)
        {
            this._numericId = number;
            this._textId = text;
            this._parentTextId = parentTextId;
        }

        /// <summary>
        /// Uses empty strings instead of null, so TextKeyName, == and GetHashCode can run on a
        /// default entry without a null string.
        /// </summary>
        public EnumerationEntry()
        {
            this._numericId = 0;
            this._textId = "";
            this._parentTextId = "";
        }
       
        
        public int NumericID
        {
            get
            {
                return this._numericId;
            }
            set
            {
                this._numericId = value;
            }
        }

        public string TextID
        {
            get
            {
                return this._textId;
            }
            set
            {
                this._textId = value;
            }
        }

        public string ParentTextID
        {
            get
            {
                return this._parentTextId;
            }
            set
            {
                this._parentTextId = value;
            }
        }

        #region ILanguageResource support

        public string TextKeyName
        {
            get
            {
                // Builds the resource key, uppercases it in invariant culture and turns dots into
                // underscores. For example, parent "Sensor.Mode" with text "Fast" gives
                // "VCI_SENSOR_MODE_FAST".
                return String.Format("VCI_{0}_{1}", ParentTextID, TextID).ToUpperInvariant().Replace(".", "_");
            }
        }

        public string TextFallbackValue
        {
            get
            {
                // Without a translation, the raw text ID is shown as it is.
                return TextID;
            }
        }
        #endregion


        /// <summary>
        /// Checking for the same reference first also covers both operands being null, which
        /// returns true.
        /// </summary>
        public static bool operator ==(EnumerationEntry a, EnumerationEntry b)
        {
            if (System.Object.ReferenceEquals(a, b))
                return true;

            // Each operand is cast to object before the null test. A plain a == null would call
            // this operator again and recurse without end.
            if (((object)a == null) || ((object)b == null))
                return false;

            // Entries are equal only if the number, the text and the parent text all match. The
            // strings are compared ordinally, so case matters.
            return a._numericId == b._numericId &&
                a.TextID == b.TextID &&
                a.ParentTextID == b.ParentTextID;
        }

        public static bool operator!=(EnumerationEntry a, EnumerationEntry b)
        {
            return !(a==b);
        }

        /// <summary>
        /// Any object that is not an EnumerationEntry, null included, gives false. Otherwise the
        /// check goes through the == operator, so Equals and == always agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj is EnumerationEntry 
                ? (EnumerationEntry)obj == this : false;
        }

        public override int GetHashCode()
        {
            // Mixes the three fields in the same order as ==. With NumericID 5, the first steps
            // give 391 + 5 = 396, then 396 * 23 = 9108, and the text hashes follow. Only the
            // constant sits inside unchecked; the later arithmetic follows the project's overflow
            // setting. All three properties have setters, so changing one after the entry is used
            // as a hash key makes it impossible to find there.
            return (((((unchecked(17 * 23)) + NumericID.GetHashCode()) * 23)+ TextID.GetHashCode()) * 23)+ParentTextID.GetHashCode();
        }


        public override string ToString()
        {
            // Returns the text ID alone, without the parent or the number.
            return _textId;
        }

    }



    /// <summary>
    /// The values of one enumeration, built from a number-to-text dictionary. Entries can be looked
    /// up by number or by text, and enumerating the set yields its EnumerationEntry objects.
    /// </summary>
    public class EnumerationSet:
        BelveTor.Model.Values.ILanguageResource,
        IEnumerable<EnumerationEntry>
    {
        #region private static
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
                       System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region FAUX_IDE
        private readonly String _TextID;
        private readonly Int32 _NumericID;


        #region ILanguageResource support

        public string TextKeyName
        {
            get
            {
                // Only the set's own text ID is transformed. For example, "Sensor.Mode" gives
                // "VCI_SENSOR_MODE", which is the prefix of each of its entries' keys.
                return String.Format("VCI_{0}", _TextID.ToUpperInvariant().Replace(".", "_"));
            }
        }

        public string TextFallbackValue
        {
            get
            {
                return _TextID;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Primary key is the numeric value and secondary key is the text value. Each entry is
        /// stored under both keys.
        /// </summary>
        private readonly MultiKeyDictionary<Int32, String, EnumerationEntry>
            _entries =
                new MultiKeyDictionary<Int32, String, EnumerationEntry>();
        /// <summary>
        /// The constructor replaces this empty instance with the caller's dictionary by reference.
        /// Later changes to that dictionary show up in EnumerationDictionary but not in _entries.
        /// </summary>
        private readonly Dictionary<Int32, String> _EnumerationDictionary =
                new Dictionary<Int32, String>();

        

        public EnumerationSet(String textID, Int32 numericID, Dictionary<Int32, String> dictionary)   
        {
            _TextID = textID;
            _NumericID = numericID;
            // A null dictionary makes the loop below throw NullReferenceException when it reads
            // dictionary.Keys.
            _EnumerationDictionary = dictionary;
            // Numeric keys are already unique here. Two numbers that share one text value collide
            // on the secondary key, and MultiKeyDictionary.Add rejects the second one. For
            // example, {1:"On", 2:"On"} keeps only one entry, so Count is 1 while
            // EnumerationDictionary.Count is 2.
            foreach (int enumValue in dictionary.Keys)
            {
                string enumTextID = dictionary[enumValue];
                _entries.Add(
                    enumValue,
                    enumTextID,
                    new EnumerationEntry(enumValue, enumTextID, textID));
            }
        }

        #region Public Member Functions
        public bool ContainsEntry(EnumerationEntry entry)
        {
            // Finds the stored entry by number, then uses value equality, so the text and parent
            // must match too. A null entry throws when its NumericID is read.
            return (_entries.ContainsKey(entry.NumericID) && _entries[entry.NumericID] == entry);
        }

        /// <summary>
        /// Tries an exact, case-sensitive match on the text keys first. If that fails, it scans
        /// every text value comparing uppercase forms in the current culture. On a case-insensitive
        /// hit it rewrites the caller's string to the stored spelling: "on" becomes "On" and the
        /// method returns true. The scan takes time in proportion to Count.
        /// </summary>
        public Boolean DoesContain(ref String textValue)
        {
            if (textValue == null)
            {
                throw new ArgumentNullException("textValue");
            }
            else if (textValue.Length <= 0)
            {
                throw new ArgumentOutOfRangeException("textValue is empty");
            }

            if (_entries.ContainsKeySecondary(textValue))
                return true;

            // Check to see if it is within possible values, while being case insensitive
            foreach (String strEnumeration in TextValues)
            {
                if (strEnumeration.ToUpper() == textValue.ToUpper())
                {
                    textValue = strEnumeration;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exact, case-sensitive text lookup. Unlike DoesContain, it does no case folding and does
        /// not rewrite the argument.
        /// </summary>
        public bool ContainsKey(String textId)
        {
            return _entries.ContainsKeySecondary(textId);
        }

        public bool ContainsKey(Int32 numericId)
        {
            return _entries.ContainsKey(numericId);
        }
        #endregion


        #region Public Properties
        public String TextID
        {
            get { return _TextID; }
        }

        public Int32 NumericID
        {
            get { return _NumericID; }
        }

        /// <summary>
        /// Counts stored entries. This can be less than EnumerationDictionary.Count when duplicate
        /// text values were rejected during construction.
        /// </summary>
        public int Count
        {
            get
            {
                return _entries.Count;
            }
        }

        /// <summary>
        /// Returns the live key collection, so it follows any later changes to _entries.
        /// </summary>
        public IEnumerable<String> TextValues
        {
            get
            {
                return _entries.KeysSecondary;
            }
        }
        public IEnumerable<Int32> NumberValues
        {
            get
            {
                return _entries.Keys;
            }
        }

        public Dictionary<Int32, String> EnumerationDictionary
        {
            get
            {
                return _EnumerationDictionary;
            }
        }
        #endregion
        #region Public Indexers
        /// <summary>
        /// Returns null for an unknown text, because MultiKeyDictionary.Item returns default
        /// instead of throwing.
        /// </summary>
        public EnumerationEntry this[String textId]
        {
            get
            {
                return _entries[textId];
            }
        }
        /// <summary>
        /// Returns null for an unknown number, for the same reason.
        /// </summary>
        public EnumerationEntry this[Int32 numericId]
        {
            get
            {
                return _entries[numericId];
            }
        }
        #endregion

        /// <summary>
        /// Gets the string value of an EnumerationSet item's TextValue
        /// </summary>
        /// <returns>The string attached to the enumeration. If it cannot find one it will return string.Empty.</returns>
        public string GetValue(Int32 numericID)
        {
            EnumerationEntry value = _entries[numericID];
            // A missing number gives null from the lookup, which is turned into an empty string
            // here.
            if (value == null)
                return String.Empty;

            return value.TextID;
        }

        #region Enumerable
        /// <summary>
        /// Yields entries in the order of the underlying Dictionary's values. That order is not
        /// sorted by number.
        /// </summary>
        public IEnumerator<EnumerationEntry> GetEnumerator()
        {
            return _entries.Items.GetEnumerator();

        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _entries.Items.GetEnumerator();
        }
        #endregion
        
    }

    /// <summary>
    /// Enumeration entry backed by an EnumerationSet. The constructor rejects a null set and a set
    /// with nothing at all in it.
    /// </summary>
    public class EnumerationObject: DictionaryObject
    {
        readonly EnumerationSet _EnumerationSet;

        public EnumerationObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            EnumerationSet enumerationSet) :
            base(ObjectType.ENUMERATION, accessType, textID, numericID, resourceID)
        {
            // A set is turned away only when both its entries and its source dictionary are empty.
            // It is accepted if the dictionary has items but no entries were stored, for example
            // when every text value was null and so rejected by MultiKeyDictionary.Add.
            if (enumerationSet == null)
            {
                throw new ArgumentNullException("enumerationSet");
            }
            else if (enumerationSet.Count < 1 && enumerationSet.EnumerationDictionary.Count < 1)
            {
                throw new ArgumentOutOfRangeException("Both enumerationSet.TextValues and enumerationSet.EnumerationDictionary are empty");
            }

            _EnumerationSet = enumerationSet;
        }

        #region Public Properties
        /// <summary>
        /// These are the text keys of the set's stored entries, so duplicates or nulls left out
        /// during construction do not appear.
        /// </summary>
        public IEnumerable<String> PossibleValues
        {
            get { return _EnumerationSet.TextValues; }
        }

        public EnumerationSet EnumerationSet
        {
            get { return _EnumerationSet; }
        }

        public Dictionary<Int32, String> EnumerationDictionary
        {
            get { return _EnumerationSet.EnumerationDictionary; }
        }
        #endregion
    }
    
    /// <summary>
    /// List-of-enumerations entry. This constructor always leaves DefaultCount at 0 and DefaultList
    /// at null, and stores the enumeration set without a null check.
    /// </summary>
    public class EnumListObject: DictionaryObject
    {
        readonly UInt32 _DefaultCount;
        readonly Int32[] _DefaultList;
        readonly EnumerationSet _Enumerations;

        public EnumListObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID, 
            EnumerationSet enumerationSet) : base(ObjectType.ENUM_LIST, accessType, textID, numericID, resourceID)
        {
            _DefaultCount = 0;
            _DefaultList = null;
            _Enumerations = enumerationSet;
        }
        #region Public Properties
        public Int32[] DefaultList
        {
            get { return _DefaultList; }
        }
        public UInt32 DefaultCount
        {
            get { return _DefaultCount; }
        }
        public EnumerationSet Enumerations
        {
            get { return _Enumerations; }
        }
        #endregion
    }
    
    /// <summary>
    /// Find-target entry with no added data.
    /// </summary>
    public class FeatureFindTargetObject: DictionaryObject
    {
        public FeatureFindTargetObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID) :
            base(ObjectType.FEATURE_FIND_TARGET, accessType, textID, numericID, resourceID)
        { 
        }

        /// <summary>
        /// Returns fixed text and reads nothing, so the reader's position does not change.
        /// </summary>
        public override string ToString(BinaryReader reader)
        {
            return "not implemented";
        }
    }
    
    /// <summary>
    /// Float list entry holding an allowed range and a precision. No default value is checked.
    /// </summary>
    public class FloatListObject: DictionaryObject
    {
        readonly BelveTor.Model.Common.FloatRange _AllowedRange;
        readonly Int32 _Precision;

        #region Public Properties
        public BelveTor.Model.Common.FloatRange AllowedRange
        {
            get { return _AllowedRange; }
        }
        public Int32 Precision
        {
            get { return _Precision; }
        }
        #endregion

        public FloatListObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            BelveTor.Model.Common.FloatRange allowedRange,
            Int32 precision) : base(ObjectType.FLOAT_LIST, accessType, textID, numericID, resourceID)
        {
            _AllowedRange = allowedRange;
            _Precision = precision;
        }
    }
    
    /// <summary>
    /// Single float entry. The constructor makes sure the default lies within the allowed range as
    /// judged by FloatRange.DoesContain.
    /// </summary>
    public class FloatObject: DictionaryObject
    {
        readonly BelveTor.Model.Common.FloatRange _AllowedRange;
        readonly Single _DefaultValue;
        readonly Int32 _Precision;

        public FloatObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            BelveTor.Model.Common.FloatRange allowedRange,
            Single defaultValue,
            Int32 precision) : base(ObjectType.FLOAT, accessType, textID, numericID, resourceID)
        {
            // Throws before any field of this class is assigned, so no object with an out-of-range
            // default is ever returned.
            if (!allowedRange.DoesContain(defaultValue))
            {
                throw new ArgumentOutOfRangeException("defaultValue");
            }

            _AllowedRange = allowedRange;
            _DefaultValue = defaultValue;
            _Precision = precision;
        }
        #region Public Properties
        public BelveTor.Model.Common.FloatRange AllowedRange
        {
            get { return _AllowedRange; }
        }
        public Single DefaultValue
        {
            get { return _DefaultValue; }
        }
        public Int32 Precision
        {
            get { return _Precision; }
        }
        #endregion   
    }
    
    /// <summary>
    /// Float point list entry storing a range and a precision without checking them.
    /// </summary>
    public class FloatPointListObject: DictionaryObject
    {
        readonly BelveTor.Model.Common.FloatRange _AllowedRange;
        readonly Int32 _Precision;

        public FloatPointListObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            BelveTor.Model.Common.FloatRange allowedRange,
            Int32 precision) : base(ObjectType.FLOAT_POINT_LIST, accessType, textID, numericID, resourceID)
        {
            _AllowedRange = allowedRange;
            _Precision = precision;
        }
        #region Public Properties
        public BelveTor.Model.Common.FloatRange AllowedRange
        {
            get { return _AllowedRange; }
        }
        public Int32 Precision
        {
            get { return _Precision; }
        }
        #endregion  
    }
    
    /// <summary>
    /// Float range entry with a range, a precision and a typedef table.
    /// </summary>
    public class FloatRangeObject: DictionaryObject
    {
        readonly BelveTor.Model.Common.FloatRange _AllowedRange;
        readonly Int32 _Precision;
        
        #region Public Properties
        public BelveTor.Model.Common.FloatRange AllowedRange
        {
            get { return _AllowedRange; }
        }
        public Int32 Precision
        {
            get { return _Precision; }
        }
        #endregion


        public FloatRangeObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            BelveTor.Model.Common.FloatRange allowedRange,
            Int32 precision,
            MultiKeyDictionary< int, string, string > typeDefs) : 
            base(ObjectType.FLOAT_RANGE, accessType, textID, numericID, resourceID)
        {
            _AllowedRange = allowedRange;
            _Precision = precision;
            // Typedefs are assigned through the base's protected setter once the base constructor
            // has run.
            TypeDefs = typeDefs;
        }

        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }

    }

    /// <summary>
    /// Float statistics entry. The scale string is kept as given, null included.
    /// </summary>
    public class FloatStatisticsObject: DictionaryObject
    {
        private string _scale;
        public FloatStatisticsObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            string scale) :
            base(ObjectType.FLOAT_STATISTICS, accessType, textID, numericID, resourceID)
        {
            _scale = scale;
        }


        #region Public Properties

        public string Scale
        {
            get { return _scale; }
        }


        #endregion

        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }

    }

    /// <summary>
    /// Reference list entry whose stream value is one length-prefixed string.
    /// </summary>
    public class GenericReferenceListObject : DictionaryObject
    {
        public GenericReferenceListObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID) :
            base(ObjectType.GENERIC_REFERENCE_LIST, accessType, textID, numericID, resourceID)
        {
        }

        public override string ToString(BinaryReader reader)
        {
            // BinaryReader.ReadString reads a 7-bit encoded length and then that many bytes in the
            // reader's encoding. The reader moves past both.
            return reader.ReadString();
        }


    }
    /// <summary>
    /// Single reference entry. It reads its stream value the same way as the list form.
    /// </summary>
    public class GenericReferenceObject : DictionaryObject
    {
        public GenericReferenceObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID) :
            base(ObjectType.GENERIC_REFERENCE, accessType, textID, numericID, resourceID)
        {
        }

        public override string ToString(BinaryReader reader)
        {
            // Reads one length-prefixed string, so the stream moves past the prefix and the text.
            return reader.ReadString();
        }
    }

    /// <summary>
    /// Histogram entry with no added data. Its stream form is not read here.
    /// </summary>
    public class HistogramObject : DictionaryObject
    {
        public HistogramObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID) :
            base(ObjectType.HISTOGRAM, accessType, textID, numericID, resourceID)
        {
        }


        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }


    }

    /// <summary>
    /// Image entry holding an enumeration set. EnumerationDictionary throws NullReferenceException
    /// if the set passed in was null.
    /// </summary>
    public class ImageBMPObject: DictionaryObject
    {
        readonly EnumerationSet _EnumerationSet;

        public ImageBMPObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            EnumerationSet enumerationSet) :
            base(ObjectType.BCR_RESULT, accessType, textID, numericID, resourceID)
        {
            _EnumerationSet = enumerationSet;
        }
        #region Public Properties
        public Dictionary<Int32, String> EnumerationDictionary
        {
            get { return _EnumerationSet.EnumerationDictionary; }
        }
        #endregion

        /// <summary>
        /// Reads a 32-bit status, then a 32-bit byte length, then the bytes read of that length
        /// (fewer if the stream ends), decoded as UTF-8.
        /// The result is "status text", for example status 0 with "ABC" gives "0 ABC". A length
        /// above Int32.MaxValue becomes negative when cast and makes ReadBytes throw.
        /// </summary>
        public override string ToString(System.IO.BinaryReader reader)
        {
            int status = reader.ReadInt32();

            uint length = reader.ReadUInt32();
            byte[] value = reader.ReadBytes((int)length);
           
            StringBuilder sb = new StringBuilder();
            // The status is written with a trailing space before the text. Status 3 with a length
            // of 0 gives "3 ".
            sb.AppendFormat("{0} ", status);
            // Encoding.UTF8 swaps invalid byte sequences for the replacement character instead of
            // throwing. This covers a sequence cut off by a short read.
            String str = Encoding.UTF8.GetString(value);
            sb.Append(str);

            return sb.ToString();
        }
    }
    
    /// <summary>
    /// Event list entry. Enumerations is a public field, so any caller can replace the set after
    /// construction.
    /// </summary>
    public class InspectionEventListObject : DictionaryObject
    {
        public EnumerationSet Enumerations;
        public InspectionEventListObject(AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            EnumerationSet enumerationSet) :
            base(ObjectType.INSPECTION_EVENT_LIST, accessType, textID, numericID, resourceID)
        {
            Enumerations = enumerationSet;
        }
    }

    /// <summary>
    /// Info list entry with no added data or stream reading.
    /// </summary>
    public class InspectionInfoListObject: DictionaryObject
    {
        public InspectionInfoListObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID):
            base(ObjectType.INSPECTION_INFO_LIST, accessType, textID, numericID, resourceID)
        {
        }
    }
    
    /// <summary>
    /// Integer statistics entry. The scale string is stored as given.
    /// </summary>
    public class Int32StatisticsObject: DictionaryObject
    {
        private string _scale;
        public Int32StatisticsObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            string scale) :
            base(ObjectType.INT32_STATISTICS, accessType, textID, numericID, resourceID)
        {
            _scale = scale;
        }

        #region Public Properties
        public string Scale
        {
            get { return _scale; }
        }
        #endregion
        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }
    }

    
    /// <summary>
    /// 16-bit signed entry. The constructor rejects a default outside the allowed range.
    /// </summary>
    public class Integer16Object: DictionaryObject
    {
        readonly BelveTor.Model.Common.Integer16Range _AllowedRange;
        readonly Int16 _DefaultValue;

        public Integer16Object(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            BelveTor.Model.Common.Integer16Range allowedRange,
            Int16 defaultValue) : base(ObjectType.INTEGER16, accessType, textID, numericID, resourceID)
        {
            if (!allowedRange.DoesContain(defaultValue))
            {
                throw new ArgumentOutOfRangeException("defaultValue");
            }

            _AllowedRange = allowedRange;
            _DefaultValue = defaultValue;
        }

        #region Public Properties
        public BelveTor.Model.Common.Integer16Range AllowedRange
        {
            get { return _AllowedRange; }
        }
        public Int16 DefaultValue
        {
            get { return _DefaultValue; }
        }
        #endregion



        public override string ToString(BinaryReader reader)
        {
            
            // BinaryReader reads little-endian, so the bytes 0xFE 0xFF give "-2", and the stream
            // moves forward two bytes.
            return reader.ReadInt16().ToString();
        }
    }

    /// <summary>
    /// Integer list entry storing only an allowed range.
    /// </summary>
    public class Integer32ListObject: DictionaryObject
    {
        readonly BelveTor.Model.Common.Integer32Range _AllowedRange;

        public Integer32ListObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            BelveTor.Model.Common.Integer32Range allowedRange) : base(ObjectType.INTEGER32_LIST, accessType, textID, numericID, resourceID)
        {
            _AllowedRange = allowedRange;
            
        }

        #region Public Properties
        public BelveTor.Model.Common.Integer32Range AllowedRange
        {
            get { return _AllowedRange; }
        }
        #endregion



    }

    /// <summary>
    /// Unsigned 16-bit entry with a range-checked default value.
    /// </summary>
    public class Uint16Object : DictionaryObject
    {
        readonly BelveTor.Model.Common.Uint16Range _AllowedRange;
        readonly UInt16 _DefaultValue;

        public Uint16Object(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            BelveTor.Model.Common.Uint16Range allowedRange,
            UInt16 defaultValue) : base(ObjectType.UINT16, accessType, textID, numericID, resourceID)
        {
            if (!allowedRange.DoesContain(defaultValue))
            {
                throw new ArgumentOutOfRangeException("defaultValue");
            }

            _AllowedRange = allowedRange;
            _DefaultValue = defaultValue;
        }
        #region Public Properties
        public BelveTor.Model.Common.Uint16Range AllowedRange
        {
            get { return _AllowedRange; }
        }
        public UInt16 DefaultValue
        {
            get { return _DefaultValue; }
        }

        /// <summary>
        /// Reads two bytes, so the stream moves past a 16-bit value.
        /// </summary>
        public override string ToString(BinaryReader reader)
        {
            // Little-endian, so the bytes 0x34 0x12 give 0x1234, written as "4660".
            return reader.ReadUInt16().ToString();
        }
        #endregion
    }
    
    /// <summary>
    /// Unsigned 32-bit entry with a range-checked default value.
    /// </summary>
    public class Uint32Object: DictionaryObject
    {
        readonly BelveTor.Model.Common.Uint32Range _AllowedRange;
        readonly UInt32 _DefaultValue;

        public Uint32Object(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            BelveTor.Model.Common.Uint32Range allowedRange,
            UInt32 defaultValue) : base(ObjectType.UINT32, accessType, textID, numericID, resourceID)
        {
            if (!allowedRange.DoesContain(defaultValue))
            {
                throw new ArgumentOutOfRangeException("defaultValue");
            }

            _AllowedRange = allowedRange;
            _DefaultValue = defaultValue;
        }
        #region Public Properties
        public BelveTor.Model.Common.Uint32Range AllowedRange
        {
            get { return _AllowedRange; }
        }
        public UInt32 DefaultValue
        {
            get { return _DefaultValue; }
        }

        public override string ToString(BinaryReader reader)
        {
            // Reads four little-endian bytes. For example, 01 00 00 00 gives "1".
            return reader.ReadUInt32().ToString();
        }
        #endregion

    }
    
    /// <summary>
    /// Signed 32-bit entry with a range-checked default value.
    /// </summary>
    public class Integer32Object: DictionaryObject
    {
        readonly BelveTor.Model.Common.Integer32Range _AllowedRange;
        readonly Int32 _DefaultValue;


        public Integer32Object(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            BelveTor.Model.Common.Integer32Range allowedRange,
            Int32 defaultValue) : base(ObjectType.INTEGER32, accessType, textID, numericID, resourceID)
        {
            if (!allowedRange.DoesContain(defaultValue))
            {
                throw new ArgumentOutOfRangeException("defaultValue");
            }

            _AllowedRange = allowedRange;
            _DefaultValue = defaultValue;
        }

        #region Public Properties
        public BelveTor.Model.Common.Integer32Range AllowedRange
        {
            get { return _AllowedRange; }
        }
        public Int32 DefaultValue
        {
            get { return _DefaultValue; }
        }
        #endregion

        public override string ToString(BinaryReader reader)
        {
            // Reads four little-endian bytes, so FF FF FF FF gives "-1".
            return reader.ReadInt32().ToString();
        }

    }

    /// <summary>
    /// A node of kind INTERMEDIATE, identified only by its text ID passed to the Node constructor.
    /// </summary>
    public class IntermediateNode: Node
    {
        public IntermediateNode(String textID): base(BelveTor.Model.Dictionary.NodeType.INTERMEDIATE, textID)
        {
        }
    }
    
    /// <summary>
    /// Integer range entry with an allowed range and a typedef table.
    /// </summary>
    public class Integer32RangeObject: DictionaryObject
    {
        readonly BelveTor.Model.Common.Integer32Range _AllowedRange;

        #region Public Properties
        public BelveTor.Model.Common.Integer32Range AllowedRange
        {
            get { return _AllowedRange; }
        }
        #endregion

        public Integer32RangeObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            BelveTor.Model.Common.Integer32Range allowedRange,
            MultiKeyDictionary< int, string, string> typeDefs):
            base(ObjectType.INTEGER32_RANGE, accessType, textID, numericID, resourceID)
        {
            _AllowedRange = allowedRange;
            TypeDefs = typeDefs;
        }


        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }
    }
    
    /// <summary>
    /// Match point list entry whose only added data is its typedef table.
    /// </summary>
    public class MatchPointListObject: DictionaryObject
    {
        public MatchPointListObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            MultiKeyDictionary<int, string, string> typeDefs) :
            base(BelveTor.Model.Dictionary.ObjectType.MATCH_POINT_LIST, accessType, textID, numericID, resourceID)
        {
            TypeDefs = typeDefs;
        }

        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }
    }
    
    /// <summary>
    /// Operand of a measurement. It can point to an operand ID, an element index and a tool of a
    /// related inspection, and it builds a display name from these.
    /// </summary>
    public class MeasureOperandObject: DictionaryObject
    {

        public MeasureOperandObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID) : 
            base(BelveTor.Model.Dictionary.ObjectType.MEASURE_OPERAND, accessType, textID, numericID, resourceID)
        {
        }

        /// <summary>
        /// Placeholder operand with the text "Empty", IDs of 0 and AccessType.NONE. Its tool
        /// properties stay at their defaults until set.
        /// </summary>
        public MeasureOperandObject():
            base(ObjectType.MEASURE_OPERAND, AccessType.NONE, "Empty", 0, 0)
        {
        }

        private int _OperandNumericId;
        public int OperandNumericId
        {
            get { return _OperandNumericId; }
            set { _OperandNumericId = value; }
        }
        private int _ElementIndex;
        public int ElementIndex
        {
            get { return _ElementIndex; }
            set { _ElementIndex = value; }
        }

        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }

        public Inspections.Inspection RelatedInspection { get; set; }
        public ushort ToolId { get; set; }

        public string ToolName { get; set; }

        public BelveTor.Model.Dictionary.EnumerationEntry ToolType { get; set; }
        
        /// <summary>
        /// Builds a display name from the text ID. For example, "Sensor.Inspection.Tools.Blob.Area"
        /// loses its prefix to give "Blob.Area". If a related inspection has a tool whose
        /// InstanceLifeTimeID equals ToolId, that tool's pending name is used. Otherwise the text
        /// after the prefix is kept, and a text ID without the prefix is returned unchanged.
        /// </summary>
        public override string ToString()
        {
            string txt = TextID;

            const string prefix = "Sensor.Inspection.Tools.";
            if (txt.Contains(prefix))
            {
                txt = txt.Substring(prefix.Length);
                // Any operand whose remaining text contains "Constant" shows just "Constant", and
                // no tool lookup is done.
                if (txt.Contains("Constant"))
                {
                    txt = "Constant";
                }
                else
                {
                    if (RelatedInspection != null)
                    {
                        // The first tool with a matching InstanceLifeTimeID wins. With no match,
                        // the name keeps the remainder after the prefix.
                        var tool = RelatedInspection.Tools.FirstOrDefault(t => t.InstanceLifeTimeID == ToolId);
                        if (tool != null)
                        {
                            txt = tool.ToolNameValue.PendingValue;
                        }
                    }
                }
            }
            return txt;
        }
    }
    
    /// <summary>
    /// Measurement result entry whose only added data is its typedef table.
    /// </summary>
    public class MeasureResultObject: DictionaryObject
    {
        public MeasureResultObject(
            AccessType accessType,
            string textID,
            Int32 numericID,
            Int32 resourceID,
            MultiKeyDictionary< int, string, string> typeDefs):
            base(ObjectType.MEASURE_RESULT, accessType, textID, numericID, resourceID)
        {
            TypeDefs = typeDefs;
        }

        public override string ToString(BinaryReader reader)
        {
            return base.ToString(reader);
        }


    }
    
    /// <summary>
    /// A map reachable by either of two keys. It keeps secondary-to-primary, primary-to-secondary
    /// and primary-to-item dictionaries, and lookups by secondary key go through the primary key.
    /// If both key types are the same type, calls to the indexer or Item are ambiguous at compile
    /// time.
    /// </summary>
    public class MultiKeyDictionary<PrimaryKeyType, SecondaryKeyType, DictionaryType>
    {
        #region Private Static Members
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
           System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        private Dictionary<SecondaryKeyType, PrimaryKeyType> _keyPairs = 
            new Dictionary<SecondaryKeyType, PrimaryKeyType>();
        private Dictionary<PrimaryKeyType, SecondaryKeyType> _keyReversePairs =
            new Dictionary<PrimaryKeyType, SecondaryKeyType>();
        private Dictionary<PrimaryKeyType, DictionaryType> _DictionaryItems = 
            new Dictionary<PrimaryKeyType, DictionaryType>();

        public MultiKeyDictionary()
        {
        }

        #region Public Indexers
        /// <summary>
        /// The indexer's metadata name is changed from the default "Item" because this class
        /// declares methods named Item, and the two names would clash.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Indexer")]
        public DictionaryType this[PrimaryKeyType key]
        {
            get
            {
                return Item(key);
            }
        }

        [System.Runtime.CompilerServices.IndexerName("Indexer")]
        public DictionaryType this[SecondaryKeyType key]
        {
            get
            {
                return Item(key);
            }
        }
        #endregion

        #region Public Member Functions
        /// <summary>
        /// A missing key returns default(DictionaryType), which is null for reference types and 0
        /// for numbers, instead of throwing.
        /// </summary>
        public DictionaryType Item(PrimaryKeyType key)
        {
            if (_DictionaryItems.ContainsKey(key))
                return _DictionaryItems[key];

            return default(DictionaryType);
        }

        public DictionaryType Item(SecondaryKeyType key)
        {
            // Resolves secondary to primary first, then checks that the primary has an item, so an
            // unknown key at either step gives default.
            if (_keyPairs.ContainsKey(key) && _DictionaryItems.ContainsKey(_keyPairs[key]))
                return _DictionaryItems[_keyPairs[key]];

            return default(DictionaryType);
        }

        public bool Add(
            MultiKeyDictionary<PrimaryKeyType, SecondaryKeyType, DictionaryType> dictionaryToAdd)
        {
            // Copies every pair of the other dictionary by walking its secondary keys and
            // resolving each one's primary key and item.
            foreach (SecondaryKeyType secondaryKey in dictionaryToAdd.KeysSecondary)
            {
                PrimaryKeyType primaryKey = dictionaryToAdd.Key(secondaryKey);

                this.Add(primaryKey, secondaryKey, dictionaryToAdd.Item(primaryKey));
            }

            // Returns true even when single entries were rejected. Those failures are only logged
            // by the three-argument Add.
            return true;
        }

        public bool Add(PrimaryKeyType Primary, SecondaryKeyType Secondary, DictionaryType Item)
        {
            bool result = true;


            try
            {
                // The secondary map is filled first, so a duplicate or null secondary key throws
                // before anything is added, and false is returned. A duplicate primary key also
                // ends in false.
                _keyPairs.Add(Secondary, Primary);
                _keyReversePairs.Add(Primary, Secondary);
                _DictionaryItems.Add(Primary, Item);

            }
            catch (ArgumentNullException e)
            {
                Log.ErrorFormat("Swallowing ArgumentNullException: {0}", e.Message);
                result = false;
            }
            catch (ArgumentException e)
            {
                Log.ErrorFormat("Swallowing ArgumentException:{0}", e.Message);
                result = false;
            }
           
            return result;
        }

        /// <summary>
        /// Clears all three maps together so they stay in step.
        /// </summary>
        public void Clear()
        {
            _keyPairs.Clear();
            _keyReversePairs.Clear();
            _DictionaryItems.Clear();
        }
        #endregion

        #region Public Properties
        public int Count
        {
            // Counts stored items, which is the size of the primary-to-item map.
            get { return _DictionaryItems.Count; }
        }

        public IEnumerable<DictionaryType> Items 
        { 
            // A lazy iterator over the item values. Adding or clearing while it is being
            // enumerated makes Dictionary's enumerator throw InvalidOperationException.
            get 
                {
                    foreach (DictionaryType t in _DictionaryItems.Values)
                    {
                        yield return t;
                    }
                }
        }

        public IEnumerable<PrimaryKeyType> Keys 
        {
            // Returns the live primary key collection of the item map.
            get { return _DictionaryItems.Keys; }        
        }
        
        public IEnumerable<SecondaryKeyType> KeysSecondary
        {
            // Returns the live secondary key collection, in the secondary map's own order.
            get { return _keyPairs.Keys; }
        }

        public bool ContainsKey(PrimaryKeyType key)
        {
            return _DictionaryItems.ContainsKey(key);
        }

        public bool ContainsKeySecondary(SecondaryKeyType key)
        {
            return _keyPairs.ContainsKey(key);
        }

        public PrimaryKeyType Key(SecondaryKeyType key)
        {
            // Unlike Item, this throws KeyNotFoundException for an unknown secondary key.
            return _keyPairs[key];
        }

        public SecondaryKeyType SecondaryKey(PrimaryKeyType key)
        {
            // Throws KeyNotFoundException for an unknown primary key, unlike Item.
            return _keyReversePairs[key];
        }
        #endregion
    }
}
