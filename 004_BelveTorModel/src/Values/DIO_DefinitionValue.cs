/*
 * Holds one digital I/O definition value in two copies, a pending one the user edits and an actual
 * one loaded from a device stream, plus a set of limit rules. The stream reader fills the actual
 * copy from either a fixed binary layout or a parenthesised colon-separated text, and in binary
 * mode it can also read the rules that follow. The pending setter checks candidates against those
 * rules before accepting them, and the sync overrides copy between the two copies. The writer
 * always emits the pending copy as text, and ToString reports the actual copy and, when the base
 * reports limits, the rules.
 */
namespace BelveTor.Model.Values
{
    using System;     
    using System.IO;
    using System.Collections.Generic;
    using System.Text;

    using log4net;

    using BelveTor.Model.Common;
    using BelveTor.Model.Dictionary;

    /// <summary>
    /// Internal state is never handed out directly: both copies are readonly instances that are
    /// only copied into, and the property getters return clones.
    /// </summary>
    public class DIO_DefinitionValue : DataValue
    {
        /// <summary>
        /// Six numeric fields describing one definition, with value equality over all six so it can
        /// serve for change detection and as a dictionary key.
        /// </summary>
        public class DioDefinition
        {
            private uint _OutputDelay;
            private uint _PulseDuration;
            private UInt16 _Meaning;
            private UInt16 _ActiveLevelType;
            private UInt16 _LatchedType;
            private UInt16 _ProductChangeType;

            public DioDefinition()
            {
                _OutputDelay = 0; 
                _PulseDuration = 0; 
                _Meaning = 0; 
                _ActiveLevelType = 0; 
                _LatchedType = 0;
                _ProductChangeType = 0;
            }

            public uint OutputDelay
            {
                get { return _OutputDelay; }
                set { _OutputDelay = value; }
            }
            public uint PulseDuration
            {
                get { return _PulseDuration; }
                set { _PulseDuration = value; }
            }
            public UInt16 Meaning
            {
                get { return _Meaning; }
                set { _Meaning = value; }
            }
            public UInt16 ActiveLevelType
            {
                get { return _ActiveLevelType; }
                set { _ActiveLevelType = value; }
            }
            public UInt16 LatchedType
            {
                get { return _LatchedType; }
                set { _LatchedType = value; }
            }
            public UInt16 ProductChangeType
            {
                get { return _ProductChangeType; }
                set { _ProductChangeType = value; }
            }

            /// <summary>
            /// OnSetValueFromStream rejects a binary stream shorter than this, while the six fields
            /// themselves take 4 + 4 + 2 * 4 = 16 bytes.
            /// </summary>
            public static int MySize = 17; // 4 + 4 + (4 * 2) + 1 (length of string);
            /// <summary>
            /// The text parser must return exactly this many elements or the text is rejected, yet
            /// only the first six elements are assigned to fields.
            /// </summary>
            public static int MyMemberCount = 7; // cnt of elements in string

            /// <summary>
            /// Returns a new instance with the same six fields, so a caller that changes the copy
            /// does not touch the owner's state.
            /// </summary>
            public DioDefinition Clone()
            {
                var retVal = new DioDefinition();
                retVal.CopyFrom(this);
                return retVal;
            }
            /// <summary>
            /// Copies all six fields into this instance in place, so existing references to it see
            /// the new values; other must not be null.
            /// </summary>
            public void CopyFrom(DioDefinition other)
            {
                _LatchedType = other._LatchedType;
                _ActiveLevelType = other._ActiveLevelType;
                _Meaning = other._Meaning;
                _OutputDelay = other._OutputDelay;
                _PulseDuration = other._PulseDuration;
                _ProductChangeType = other._ProductChangeType;
            }

            /// <summary>
            /// base.ToString() yields the full type name, so the output looks like
            /// "Namespace.DIO_DefinitionValue+DioDefinition(10:20:1:0:0:0)".
            /// </summary>
            public override string ToString()
            {
                return (string.Format("{6}({0}:{1}:{2}:{3}:{4}:{5})",
                                OutputDelay, PulseDuration,
                                Meaning, ActiveLevelType,
                                LatchedType, ProductChangeType, base.ToString()));
            }
            /// <summary>
            /// Value equality: the same reference or both null is equal, exactly one null is not
            /// equal, and otherwise all six fields must match.
            /// </summary>
            public static bool operator ==(DioDefinition a, DioDefinition b)
            {
                if (ReferenceEquals(a, b)) return true;
                if (((object)a == null) || ((object)b == null)) return false;
                return ((a.OutputDelay == b.OutputDelay) && (a.PulseDuration == b.PulseDuration) && (a.Meaning == b.Meaning) && (a.ActiveLevelType == b.ActiveLevelType) && (a.LatchedType == b.LatchedType) && (a.ProductChangeType == b.ProductChangeType));
            }
            public static bool operator !=(DioDefinition a, DioDefinition b)
            {
                return !(a == b);
            }

            /// <summary>
            /// Delegates to the operator, so Equals, == and GetHashCode all agree on the same six
            /// fields.
            /// </summary>
            public override bool Equals(object obj)
            {
                return !ReferenceEquals(null, obj) && (obj is DioDefinition) && ((DioDefinition)obj == this);
            }

            /// <summary>
            /// Combines the same six fields as equality, so equal definitions always hash alike;
            /// each step multiplies by 23 and wraps on overflow.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked // Overflow is fine, just wrap
                {
                    int hash = 17;
                    hash = hash * 23 + OutputDelay.GetHashCode();
                    hash = hash * 23 + PulseDuration.GetHashCode();
                    hash = hash * 23 + Meaning.GetHashCode();
                    hash = hash * 23 + ActiveLevelType.GetHashCode();
                    hash = hash * 23 + LatchedType.GetHashCode();
                    hash = hash * 23 + ProductChangeType.GetHashCode();
                    return hash;
                }
            }
        }
        /// <summary>
        /// Limits for a definition: two inclusive numeric ranges plus four lists of value/mask
        /// rules, each with a separate count field that is kept apart from the list's own Count.
        /// </summary>
        public struct Rules
        {
            public UInt16 Size;
            public UInt16 Version;
            public UInt32 MinOutputDelay;
            public UInt32 MaxOutputDelay;
            public UInt32 MinOutputPulseDuration;
            public UInt32 MaxOutputPulseDuration;
            public UInt32 MeaningCount;
            public List<EnumerationValue.EnumerationRule> Meaning;
            public UInt32 ActiveLevelTypeCount;
            public List<EnumerationValue.EnumerationRule> ActiveLevelType;
            public UInt32 LatchedTypeCount;
            public List<EnumerationValue.EnumerationRule> LatchedType;
            public UInt32 ProductChangeTypeCount;
            public List<EnumerationValue.EnumerationRule> ProductChangeType;

            /// <summary>
            /// True gives usable defaults with empty lists; false zeroes every field and leaves all
            /// four lists null.
            /// </summary>
            public Rules(bool useDefaults)
            {
                if (useDefaults)
                {
                    // 52 equals the fixed rules header read in binary mode: Size 2 + Version 2 +
                    // four range fields 16 + four count-and-skip pairs 32.
                    Size = 52;
                    Version = 1;
                    MinOutputDelay = 0;
                    MaxOutputDelay = 1000;
                    MinOutputPulseDuration = 0;
                    MaxOutputPulseDuration = 1000;
                    MeaningCount = 0;
                    Meaning = new List<EnumerationValue.EnumerationRule>();
                    ActiveLevelTypeCount = 0;
                    ActiveLevelType = new List<EnumerationValue.EnumerationRule>();
                    LatchedTypeCount = 0;
                    LatchedType = new List<EnumerationValue.EnumerationRule>();
                    ProductChangeTypeCount = 0;
                    ProductChangeType = new List<EnumerationValue.EnumerationRule>();
                }
                else
                {
                    Size = 0;
                    Version = 0;
                    MinOutputDelay = 0;
                    MaxOutputDelay = 0;
                    MinOutputPulseDuration = 0;
                    MaxOutputPulseDuration = 0;
                    MeaningCount = 0;
                    // With these nulls, code that reads Meaning.Count and similar, as ToString
                    // does, would fail, so only the true form is used for _Limits.
                    Meaning = null;
                    ActiveLevelTypeCount = 0;
                    ActiveLevelType = null;
                    LatchedTypeCount = 0;
                    LatchedType = null;
                    ProductChangeTypeCount = 0;
                    ProductChangeType = null;
                }
            }

            /// <summary>
            /// Counts and lists are stored as given and are not checked against each other, so a
            /// count may differ from the list's Count.
            /// </summary>
            public Rules(UInt16 size, UInt16 version, UInt32 minOutputDelay, UInt32 maxOutputDelay, UInt32 minOutputPulseDuration, UInt32 maxOutputPulseDuration, UInt32 meaningCount, List<EnumerationValue.EnumerationRule> meaning, UInt32 activeLevelTypeCount, List<EnumerationValue.EnumerationRule> activeLevelType, UInt32 latchedTypeCount, List<EnumerationValue.EnumerationRule> latchedType, UInt32 productChangeTypeCount, List<EnumerationValue.EnumerationRule> productChangeType)
            {
                Size = size;
                Version = version;
                MinOutputDelay = minOutputDelay;
                MaxOutputDelay = maxOutputDelay;
                MinOutputPulseDuration = minOutputPulseDuration;
                MaxOutputPulseDuration = maxOutputPulseDuration;
                MeaningCount = meaningCount;
                Meaning = meaning;
                ActiveLevelTypeCount = activeLevelTypeCount;
                ActiveLevelType = activeLevelType;
                LatchedTypeCount = latchedTypeCount;
                LatchedType = latchedType;
                ProductChangeTypeCount = productChangeTypeCount;
                ProductChangeType = productChangeType;
            }

            /// <summary>
            /// Shallow copy: the struct fields are copied, but the four lists are the same List
            /// instances as in the source.
            /// </summary>
            public Rules(Rules rules)
            {
                this.Size = rules.Size;
                this.Version = rules.Version;
                this.MinOutputDelay = rules.MinOutputDelay;
                this.MaxOutputDelay = rules.MaxOutputDelay;
                this.MinOutputPulseDuration = rules.MinOutputPulseDuration;
                this.MaxOutputPulseDuration = rules.MaxOutputPulseDuration;
                this.MeaningCount = rules.MeaningCount;
                this.Meaning = rules.Meaning;
                this.ActiveLevelTypeCount = rules.ActiveLevelTypeCount;
                this.ActiveLevelType = rules.ActiveLevelType;
                this.LatchedTypeCount = rules.LatchedTypeCount;
                this.LatchedType = rules.LatchedType;
                this.ProductChangeTypeCount = rules.ProductChangeTypeCount;
                this.ProductChangeType = rules.ProductChangeType;
            }
        }

        /// <summary>
        /// One logger per declaring type, shared by all instances.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly DIO_DefinitionObject _DIO_DefinitionObject = null;

        /// <summary>
        /// Two separate instances so pending edits stay apart from the device's actual value until
        /// a sync copies one into the other.
        /// </summary>
        private readonly DioDefinition _PendingValue = new DioDefinition();
        private readonly DioDefinition _ActualValue = new DioDefinition();

        /// <summary>
        /// Starts from the default ranges 0..1000, so limit checks work before any rules arrive
        /// from a stream.
        /// </summary>
        private Rules _Limits = new Rules(true);

        /// <summary>
        /// The definition object must be non-null and is also passed to the base class.
        /// </summary>
        public DIO_DefinitionValue(bool isLocked, DIO_DefinitionObject dIO_DefinitionObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, dIO_DefinitionObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (dIO_DefinitionObject == null) throw new ArgumentNullException("DIO_DefinitionObject");
            _DIO_DefinitionObject = dIO_DefinitionObject;
        }

        /// <summary>
        /// The getter returns a clone. The private setter copies the fields in and always raises a
        /// change notification, even when nothing changed.
        /// </summary>
        public DioDefinition ActualValue
        {
            get { return this._ActualValue.Clone(); }
            private set
            {
                this._ActualValue.CopyFrom(value);
                FirePropertyChanged("ActualValue");
            }
        }
        /// <summary>
        /// The getter returns a clone. The setter ignores equal values, rejects out-of-range ones
        /// and otherwise copies the fields in and notifies.
        /// </summary>
        public DioDefinition PendingValue
        {
            get { return this._PendingValue.Clone(); }
            set
            {
                // Uses value equality, so setting an identical definition raises no change
                // notification.
                if (this._PendingValue == value) return;
                // With the default limits, OutputDelay 1500 fails because it is above 1000. The
                // error is logged and an exception is thrown, leaving the pending copy unchanged.
                if (!WithinLimits(value))
                {
                    Log.ErrorFormat("Value out of limits for {0}, trying to set: {1}",TextID, value);
                    throw new ArgumentOutOfRangeException("PendingValue");
                }

                Log.DebugFormat("{0}.PendingValue.Set: {1}",TextID, value);
                this._PendingValue.CopyFrom(value);
                FirePropertyChanged("PendingValue");
            }
        }

        /// <summary>
        /// Copies the actual value into the pending value through the public setter, so the
        /// equality shortcut and the limit check both apply and an out-of-range actual value throws
        /// here.
        /// </summary>
        protected override void OnSynchPendingToActual() { this.PendingValue = this.ActualValue; }
        /// <summary>
        /// Copies the pending value into the actual value through the private setter, which
        /// performs no limit check.
        /// </summary>
        protected override void OnSynchActualToPending() { this.ActualValue = this.PendingValue; }

        /// <summary>
        /// Being a struct, the getter returns a copy, but that copy shares the four lists with
        /// _Limits, so changing a list through it changes the stored rules. The setter copies each
        /// field and then notifies.
        /// </summary>
        public Rules Limits
        {
            get { return _Limits; }
            private set
            {
                _Limits.Size = value.Size;
                _Limits.Version = value.Version;
                _Limits.MinOutputDelay = value.MinOutputDelay;
                _Limits.MaxOutputDelay = value.MaxOutputDelay;
                _Limits.MinOutputPulseDuration = value.MinOutputPulseDuration;
                _Limits.MaxOutputPulseDuration = value.MaxOutputPulseDuration;
                _Limits.MeaningCount = value.MeaningCount;
                _Limits.Meaning = value.Meaning;
                _Limits.ActiveLevelTypeCount = value.ActiveLevelTypeCount;
                _Limits.ActiveLevelType = value.ActiveLevelType;
                _Limits.LatchedTypeCount = value.LatchedTypeCount;
                _Limits.LatchedType = value.LatchedType;
                _Limits.ProductChangeTypeCount = value.ProductChangeTypeCount;
                _Limits.ProductChangeType = value.ProductChangeType;
                FirePropertyChanged("Limits");
            }
        }

        /// <summary>
        /// Only OutputDelay and PulseDuration are tested, each against an inclusive min..max range;
        /// the four enumeration fields are not checked against the rule lists.
        /// </summary>
        public bool WithinLimits(DioDefinition candidate)
        {
            if (candidate.OutputDelay > _Limits.MaxOutputDelay) { return false; }
            if (candidate.OutputDelay < _Limits.MinOutputDelay) { return false; }
            if (candidate.PulseDuration > _Limits.MaxOutputPulseDuration) { return false; }
            if (candidate.PulseDuration < _Limits.MinOutputPulseDuration) { return false; }
            return true;
        }

        /// <summary>
        /// Splits "(a:b:c)" into its fields. It returns an empty list when the text does not start
        /// with '(' and end with ')', and stops after expectedCount fields or at the first ')'.
        /// </summary>
        List<string> parseParameters(string parametersString, int expectedCount)
        {
            StringBuilder builder   = new StringBuilder();
            List<string> retVal     = new List<string>();
            int stringLength        = parametersString.Length;
            // The closing parenthesis is checked only as the last character, but a ')' earlier in
            // the text still ends parsing at that point.
            if ((parametersString[0] != '(') || (parametersString[stringLength - 1] != ')'))
            {
                return retVal;
            }
            int i;
            int j;
            // k is the start index of the current field and begins at 1 to skip the opening
            // parenthesis.
            int k               = 1;
            char c              = ' ';
            for (i = 0; i < expectedCount; i++)
            {
                for (j = 0; j < stringLength; j++)
                {
                    // j counts characters within the current field. Since the last character is
                    // ')', the scan always meets a delimiter before running past the end.
                    c = parametersString[j + k];
                    if ((c == ':') || (c == ')'))
                    {
                        retVal.Add(builder.ToString());
                        builder.Clear();
                        // Moves k past the field and its delimiter. For "(10:20)", the first field
                        // ends at j = 2, so k becomes 1 + 2 + 1 = 4, which is the index of '2'.
                        k = k + j + 1;
                        break;
                    }
                    else
                    {
                        builder.Append(c);
                    }
                }
                // Stops the outer loop once the closing parenthesis has produced the last field,
                // even if fewer than expectedCount fields were read.
                if (c == ')') break;
            }
            return retVal;
        }

        /// <summary>
        /// Fills the actual copy from the stream. Binary mode reads the six fields in declaration
        /// order and, when the base reports limits, the rules block; text mode parses the field
        /// list.
        /// </summary>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                // Throws rather than returning false, so a short binary stream surfaces as an
                // exception to the caller.
                if (streamLengthBytes < DioDefinition.MySize)
                {
                    throw new Exception("Not enough streamLengthBytes for DioDefinition");
                }
                this._ActualValue.OutputDelay           = streamReader.ReadUInt32(); 
                this._ActualValue.PulseDuration         = streamReader.ReadUInt32(); 
                this._ActualValue.Meaning               = streamReader.ReadUInt16(); 
                this._ActualValue.ActiveLevelType       = streamReader.ReadUInt16(); 
                this._ActualValue.LatchedType           = streamReader.ReadUInt16();
                this._ActualValue.ProductChangeType     = streamReader.ReadUInt16();
                Log.DebugFormat("{6}.SetValueFromStream.Binary({0}:{1}:{2}:{3}:{4}:{5})",
                                _ActualValue.OutputDelay, _ActualValue.PulseDuration,
                                _ActualValue.Meaning, _ActualValue.ActiveLevelType,
                                _ActualValue.LatchedType, _ActualValue.ProductChangeType,TextID);
                // The notification fires before the rules are read, so the actual value stays
                // updated even if reading the rules later returns false.
                FirePropertyChanged("ActualValue");

                // The rules block follows the value directly in the same stream. Its layout is
                // Size and Version, four range values, four pairs of count and a skipped 4-byte
                // field, and then all value/mask pairs.
                if (HasLimits)
                {
                    Rules rules = new Rules(true);
                    rules.Size = (UInt16)streamReader.ReadInt16();
                    rules.Version = (UInt16)streamReader.ReadInt16();

                    // A zero size rejects the whole rules block, so the previous Limits stay in
                    // force.
                    if (rules.Size == 0)
                    {
                        string error = string.Format("Wrong Rules size");
                        Log.Error(error);
                        return false;
                    }
                    else
                    {
                        rules.MinOutputDelay = streamReader.ReadUInt32();
                        rules.MaxOutputDelay = streamReader.ReadUInt32();
                        rules.MinOutputPulseDuration = streamReader.ReadUInt32();
                        rules.MaxOutputPulseDuration = streamReader.ReadUInt32();

                        // Each count is followed by a 4-byte field that is read and discarded,
                        // keeping the reader aligned with the layout.
                        rules.MeaningCount = streamReader.ReadUInt32();
                        streamReader.ReadInt32();
                        rules.Meaning = new List<EnumerationValue.EnumerationRule>();

                        rules.ActiveLevelTypeCount = streamReader.ReadUInt32();
                        streamReader.ReadInt32();
                        rules.ActiveLevelType = new List<EnumerationValue.EnumerationRule>();

                        rules.LatchedTypeCount = streamReader.ReadUInt32();
                        streamReader.ReadInt32();
                        rules.LatchedType = new List<EnumerationValue.EnumerationRule>();

                        rules.ProductChangeTypeCount = streamReader.ReadUInt32();
                        streamReader.ReadInt32();
                        rules.ProductChangeType = new List<EnumerationValue.EnumerationRule>();

                        // Pairs are read list by list in this order, with 4 bytes per pair, so a
                        // MeaningCount of 2 consumes 8 bytes before the first ActiveLevelType
                        // pair.
                        for (int i = 0; i < rules.MeaningCount; i++)
                        {
                            UInt16 value = streamReader.ReadUInt16();
                            UInt16 mask = streamReader.ReadUInt16();
                            rules.Meaning.Add(new EnumerationValue.EnumerationRule(value, mask));
                        }
                        for (int i = 0; i < rules.ActiveLevelTypeCount; i++)
                        {
                            UInt16 value = streamReader.ReadUInt16();
                            UInt16 mask = streamReader.ReadUInt16();
                            rules.ActiveLevelType.Add(new EnumerationValue.EnumerationRule(value, mask));
                        }
                        for (int i = 0; i < rules.LatchedTypeCount; i++)
                        {
                            UInt16 value = streamReader.ReadUInt16();
                            UInt16 mask = streamReader.ReadUInt16();
                            rules.LatchedType.Add(new EnumerationValue.EnumerationRule(value, mask));
                        }
                        for (int i = 0; i < rules.ProductChangeTypeCount; i++)
                        {
                            UInt16 value = streamReader.ReadUInt16();
                            UInt16 mask = streamReader.ReadUInt16();
                            rules.ProductChangeType.Add(new EnumerationValue.EnumerationRule(value, mask));
                        }
                        // Assigned through the private setter, so the new rules replace the old
                        // ones and a Limits change notification is raised.
                        Limits = rules;
                    }
                }
                return true;
            }
            else
            {
                // Text mode reads the rules from nothing and raises no change notification; t
                // collects the success of every numeric parse.
                bool t = true;
                string sLine = "";
                char[] charsToTrim = { ' ', '"' };
                for (int i = 0; i < streamLengthBytes; i++)
                {
                    // Each byte becomes one char, so the text is treated as single-byte characters
                    // and no multi-byte decoding takes place.
                    sLine = sLine + Convert.ToChar(streamReader.ReadByte()).ToString();
                }
                // Strips surrounding spaces and double quotes from both ends, so
                // "\"(1:2:3:4:5:6:7)\"" reaches the parser as "(1:2:3:4:5:6:7)".
                sLine = sLine.TrimStart(charsToTrim);
                sLine = sLine.TrimEnd(charsToTrim);
                Log.DebugFormat("{0}.SetValueFromStream.{1}",TextID, sLine);
                List<string> sElements = parseParameters(sLine, DioDefinition.MyMemberCount);
                // Exactly seven elements are required. Fewer, for example when the text lacks its
                // parentheses and yields an empty list, return false with the actual copy
                // unchanged.
                if (sElements.Count != DioDefinition.MyMemberCount)
                {
                    Log.Error("Set DIO_DefinitionValue via text stream incorrect number of parameters");
                    return false;
                }
                uint val;
                // Once one parse fails, t stays false and every later field is left alone, while
                // fields assigned before the failure keep their new values.
                t &= (uint.TryParse(sElements[0], out val)); if (t) { _ActualValue.OutputDelay = val; }
                t &= (uint.TryParse(sElements[1], out val)); if (t) { _ActualValue.PulseDuration = val; }
                // The value is parsed as uint and then cast, so anything above 65535 wraps; for
                // example, 70000 becomes 4464.
                t &= (uint.TryParse(sElements[2], out val)); if (t) { _ActualValue.Meaning = (UInt16)val; }
                t &= (uint.TryParse(sElements[3], out val)); if (t) { _ActualValue.ActiveLevelType = (UInt16)val; }
                t &= (uint.TryParse(sElements[4], out val)); if (t) { _ActualValue.LatchedType = (UInt16)val; }
                t &= (uint.TryParse(sElements[5], out val)); if (t) { _ActualValue.ProductChangeType = (UInt16)val; }

                return t;
            }
        }

        /// <summary>
        /// Serialises the pending copy, not the actual one, as text in the form "(a:b:c:d:e:f)"
        /// with six fields, and always reports success.
        /// </summary>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            string sData = string.Format("({0}:{1}:{2}:{3}:{4}:{5})",
                                _PendingValue.OutputDelay, _PendingValue.PulseDuration,
                                _PendingValue.Meaning, _PendingValue.ActiveLevelType,
                                _PendingValue.LatchedType, _PendingValue.ProductChangeType);
            Log.InfoFormat("{0}.OnGetValueToStream: {1}",TextID, sData);
            // Writing a char array sends the characters in the writer's encoding, with no length
            // prefix and no quotes.
            streamWriter.Write(sData.ToCharArray());
            return true;
        }

        /// <summary>
        /// Lists the actual copy one field per line. When the base reports limits, it adds a
        /// summary of the ranges and counts and then every value/mask pair.
        /// </summary>
        public override string ToString()
        {
            string sRetVal;
            sRetVal = string.Format("OutputDelay:{0}\r\nPulseDuration:{1}\r\nMeaning:{2}\r\nActiveLevelType:{3}\r\nLatchedType:{4}\r\nProductChangeType:{5}",
                                                                                            _ActualValue.OutputDelay, _ActualValue.PulseDuration,
                                                                                            _ActualValue.Meaning, _ActualValue.ActiveLevelType,
                                                                                            _ActualValue.LatchedType, _ActualValue.ProductChangeType);
            if (HasLimits)
            {
                string sLine = string.Format("\r\n-------Limits-------");
                sRetVal += sLine;
                sLine = string.Format("\r\nSize:{0} Version:{1}\r\nMinOutputDelay:{2} MaxOutputDelay:{3}\r\nMinOutputPulseDuration:{4} MaxOutputPulseDuration:{5}\r\nMeaningCount:{6} Meaning.Count:{7}\r\nActiveLevelTypeCount:{8} ActiveLevelType.Count:{9}\r\nLatchedTypeCount:{10} LatchedType.Count:{11}\r\nProductChangeTypeCount:{12} ProductChangeType.Count:{13}",
                    _Limits.Size, _Limits.Version,
                    _Limits.MinOutputDelay, _Limits.MaxOutputDelay,
                    _Limits.MinOutputPulseDuration, _Limits.MaxOutputPulseDuration,
                    _Limits.MeaningCount, _Limits.Meaning.Count,
                    _Limits.ActiveLevelTypeCount, _Limits.ActiveLevelType.Count,
                    _Limits.LatchedTypeCount, _Limits.LatchedType.Count,
                    _Limits.ProductChangeTypeCount, _Limits.ProductChangeType.Count);
                sRetVal += sLine;
                // Per-list detail follows the order Meaning, LatchedType, ActiveLevelType,
                // ProductChangeType, which differs from the order in which the lists are read from
                // the stream.
                sLine = string.Format("\r\nMeaningCount:{0} Meaning.Count:{1}", _Limits.MeaningCount, _Limits.Meaning.Count);
                sRetVal += sLine;
                for (int i = 0; i < _Limits.Meaning.Count; i++)
                {
                    sLine = string.Format("\r\nValue: {0} Mask: {1}", _Limits.Meaning[i].enumValue, _Limits.Meaning[i].enumMask);
                    sRetVal += sLine;
                }
                sLine = string.Format("\r\nLatchedTypeCount:{0} LatchedType.Count:{1}", _Limits.LatchedTypeCount, _Limits.LatchedType.Count);
                sRetVal += sLine;
                for (int i = 0; i < _Limits.LatchedType.Count; i++)
                {
                    sLine = string.Format("\r\nValue: {0} Mask: {1}", _Limits.LatchedType[i].enumValue, _Limits.LatchedType[i].enumMask);
                    sRetVal += sLine;
                }
                sLine = string.Format("\r\nActiveLevelTypeCount:{0} ActiveLevelType.Count:{1}", _Limits.ActiveLevelTypeCount, _Limits.ActiveLevelType.Count);
                sRetVal += sLine;
                for (int i = 0; i < _Limits.ActiveLevelType.Count; i++)
                {
                    sLine = string.Format("\r\nValue: {0} Mask: {1}", _Limits.ActiveLevelType[i].enumValue, _Limits.ActiveLevelType[i].enumMask);
                    sRetVal += sLine;
                }
                sLine = string.Format("\r\nProductChangeTypeCount:{0} ProductChangeType.Count:{1}", _Limits.ProductChangeTypeCount, _Limits.ProductChangeType.Count);
                sRetVal += sLine;
                for (int i = 0; i < _Limits.ProductChangeType.Count; i++)
                {
                    sLine = string.Format("\r\nValue: {0} Mask: {1}", _Limits.ProductChangeType[i].enumValue, _Limits.ProductChangeType[i].enumMask);
                    sRetVal += sLine;
                }
            }
            return sRetVal;
        }

        /// <summary>
        /// Shows the same multi-line text as ToString, including the limits section when present.
        /// </summary>
        public override string FriendlyString
        {
            get { return this.ToString(); }
        }
    }

}
