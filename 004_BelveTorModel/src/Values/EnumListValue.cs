/*
 * Holds one list of enumeration entries in two copies: the actual list, filled from a stream, and
 * the pending list, which is written to a stream. Each list is exposed through a read-only
 * wrapper. The two synch overrides copy one list into the other through the property setters, so
 * each copy raises a change notification. Binary reads can also carry per-enum rule masks, which
 * replace Limits. The constructor starts Limits from defaults, with one zero-mask choice for each
 * associated enumeration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using log4net;

namespace BelveTor.Model.Values
{
    public class EnumListValue : DataValue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly EnumListObject _EnumListObject;
        private readonly EnumerationSet _AssociatedEnums;

        public EnumerationSet AssociatedEnums
        {
            get { return _AssociatedEnums; }
        }

        public EnumListObject EnumListObject
        {
            get { return _EnumListObject; }
        }

        private readonly List<EnumerationEntry> _Actual = new List<EnumerationEntry>();
        /// <summary>
        /// Wraps _Actual live, so clearing and refilling _Actual shows through ActualValue without
        /// a new wrapper.
        /// </summary>
        readonly IReadOnlyList<EnumerationEntry> _ActualRO;

        private readonly List<EnumerationEntry> _Pending = new List<EnumerationEntry>();
        readonly IReadOnlyList<EnumerationEntry> _PendingRO;

        /// <summary>
        /// A value type whose Choices list is a reference, so copies of a Rules share one Choices
        /// list.
        /// </summary>
        public struct Rules
        {
            public UInt16 Size;
            public UInt16 Version;
            public UInt32 MinListCount;
            public UInt32 MaxListCount;
            public UInt32 ChoiceCount;
            public List<EnumerationValue.EnumerationRule> Choices;

            /// <summary>
            /// With useDefaults false, Choices is null, so a list must be assigned before anything
            /// is added to it.
            /// </summary>
            public Rules(bool useDefaults)
            {
                if (useDefaults)
                {
                    Size          = 20;
                    Version       = 1;
                    MinListCount  = 0;
                    MaxListCount  = 1000;
                    ChoiceCount   = 0;
                    Choices       = new List<EnumerationValue.EnumerationRule>();
                }
                else
                {
                    Size          = 0;
                    Version       = 0;
                    MinListCount  = 0;
                    MaxListCount  = 0;
                    ChoiceCount   = 0;
                    Choices       = null;
                }
            }

            public Rules(UInt16 size, UInt16 version, UInt32 choiceCount,
                        UInt32 minListCount, UInt32 maxListCount, List<EnumerationValue.EnumerationRule> choices)
            {
                Size          = size;
                Version       = version;
                MinListCount  = minListCount;
                MaxListCount  = maxListCount;
                ChoiceCount   = choiceCount;
                Choices       = choices;
            }

            public Rules(Rules rules)
            {
                Size = rules.Size;
                Version = rules.Version;
                MinListCount = rules.MinListCount;
                MaxListCount = rules.MaxListCount;
                ChoiceCount = rules.ChoiceCount;
                Choices = rules.Choices;
            }
        }

        /// <summary>
        /// Starts from defaults so the constructor has a list to add choices to.
        /// </summary>
        private Rules _Limits = new Rules(true);

        public EnumListValue(bool isLocked, EnumListObject enumListObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, enumListObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            _EnumListObject = enumListObject;
            _AssociatedEnums = enumListObject.Enumerations;
            _ActualRO = new ReadOnlyCollection<EnumerationEntry>(_Actual);
            _PendingRO = new ReadOnlyCollection<EnumerationEntry>(_Pending);
            // Adds through the field, not the Limits getter, because the getter returns a copy of
            // the struct; three associated enums give three choices with mask 0 and a ChoiceCount
            // of 3.
            foreach (var enumValue in _AssociatedEnums)
            {
                _Limits.Choices.Add(new EnumerationValue.EnumerationRule((ushort)enumValue.NumericID,0));
            }
            _Limits.ChoiceCount = (uint)_Limits.Choices.Count;
        }

        public override void Dispose()
        {
            base.Dispose();
            _Actual.Clear();
            _Pending.Clear();
        }

        public IReadOnlyList<EnumerationEntry> ActualValue
        {
            get { return _ActualRO; }
            // Replaces the contents of _Actual in place and then notifies; OnSynchActualToPending
            // uses it.
            private set
            {
                _Actual.Clear();
                _Actual.AddRange(value);
                FirePropertyChanged("ActualValue");
            }
        }

        public IReadOnlyList<EnumerationEntry> PendingValue
        {
            get { return _PendingRO; }
            set
            {
                // Copied first, so the list taken from the getter can be set back.
                List<EnumerationEntry> entries = value.ToList();
                _Pending.Clear();
                _Pending.AddRange(entries);
                FirePropertyChanged("PendingValue");
            }
        }

        protected override void OnSynchPendingToActual()
        {
            // The PendingValue setter copies the entries first, so this does not alias the actual
            // list.
            PendingValue = ActualValue;
        }
        
        protected override void OnSynchActualToPending()
        {
            ActualValue = PendingValue;
        }

        public Rules Limits
        {
            // Returns a copy of the struct; changing its scalar fields does not touch _Limits, but
            // its Choices list is the same list object.
            get { return _Limits; }
            private set
            {
                // Copies field by field into the existing struct field; the Choices list reference
                // is taken over from value, not copied.
                _Limits.Size = value.Size;
                _Limits.Version = value.Version;
                _Limits.MinListCount = value.MinListCount;
                _Limits.MaxListCount = value.MaxListCount;
                _Limits.ChoiceCount = value.ChoiceCount;
                _Limits.Choices = value.Choices;
                FirePropertyChanged("Limits");
            }
        }

        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                // The binary layout is a UInt32 count followed by that many Int32 numeric IDs,
                // each looked up through the associated enumerations' integer indexer.
                _Actual.Clear();
                var count = streamReader.ReadUInt32();
                for (int i = 0; i < count; ++i)
                {
                    var tmp = streamReader.ReadInt32();
                    var value = AssociatedEnums[tmp];
                    _Actual.Add(value);
                }
                FirePropertyChanged("ActualValue");
                Log.DebugFormat("Binary Enumlist Count: {0}", count);
                // The rule block follows the list: UInt16 size, UInt16 version, UInt32 rule count,
                // then one pair of Int16 ID and Int16 mask per rule.
                if (HasLimits)
                {
                    //read off old enum Rules
                    var rules = new List<EnumerationValue.EnumerationRule>();

                    //read off new enum Rules
                    var newRules = new Rules(true);
                    // Built from defaults, so Choices starts as a fresh empty list, and
                    // MinListCount and MaxListCount stay at 0 and 1000 because the stream does not
                    // carry them.
                    newRules.Size = streamReader.ReadUInt16();
                    newRules.Version = streamReader.ReadUInt16();
                    newRules.ChoiceCount = streamReader.ReadUInt32();
                    ushort EnumID, mask;
                    for (int i = 0; i < newRules.ChoiceCount; ++i)
                    {
                        EnumID = (UInt16)streamReader.ReadInt16();
                        mask = (UInt16)streamReader.ReadInt16();
                        rules.Add(new EnumerationValue.EnumerationRule(EnumID, mask));
                    }
                    // Rebuilds the choices in the order of the associated enums. With stream rules
                    // (3,1) and (7,4) and enums 3, 5 and 7, the result is (3,1), (5,0), (7,4).
                    // Rules for IDs outside the enums are dropped, and for a repeated ID the first
                    // match wins.
                    foreach (var enumValue in _AssociatedEnums)
                    {
                        // Reset for each enum, so an enum with no matching rule gets mask 0.
                        mask = 0;
                        for (int i = 0; i < newRules.ChoiceCount; ++i)
                        {
                            if (rules[i].enumValue == enumValue.NumericID)
                            {                               
                                mask = rules[i].enumMask;
                                break;
                            }
                        }
                        newRules.Choices.Add(new EnumerationValue.EnumerationRule((UInt16)enumValue.NumericID, mask));
                    }
                    newRules.ChoiceCount = (uint) newRules.Choices.Count;
                    Limits = newRules;
                }
                return true;
            }
            else
            {
                // The text form is comma-separated: first the count, then one text ID per entry,
                // looked up through the string indexer; for example "2,Red,Blue" expects 2 and
                // yields two entries.
                var ba = streamReader.ReadBytes(streamLengthBytes);
                var s = Encoding.UTF8.GetString(ba);
                var segs = s.Split(',');
                UInt32 expectedCount = 0;
                _Actual.Clear();
                if (segs.Length > 0)
                {
                    // If parsing fails, expectedCount stays 0, so the check below fails unless no
                    // entries follow.
                    if (!UInt32.TryParse(segs[0], out expectedCount))
                    {
                        Log.ErrorFormat("Got bad count for enumlist, tried to uint: {0}", segs[0]);
                    }

                    _Actual.AddRange(from seg in segs.Skip(1)
                                     select _AssociatedEnums[seg]);
                }
                // An empty payload splits to one empty segment, which gives a count of 0 and no
                // entries, and returns true. On a mismatch, _Actual keeps the parsed entries but
                // no change notification is raised.
                if (_Actual.Count != expectedCount)
                {
                    Log.ErrorFormat("ActualCount not equal to expectedCount: {0} != {1}", _Actual.Count, expectedCount);
                    return false;
                }
                FirePropertyChanged("ActualValue");
                return true;
            }
        }

        /// <summary>
        /// Writes the pending list, not the actual one, as text in braces with colons; pending
        /// entries Red and Blue produce "{2:Red:Blue}".
        /// </summary>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            var sb = new StringBuilder();
            var pv = PendingValue;
            // The doubled brace is the format escape for a literal opening brace.
            sb.AppendFormat("{{{0}", pv.Count);
            for (int i = 0; i < pv.Count; ++i)
            {
                sb.AppendFormat(":{0}", pv[i].TextID);
            }
            sb.Append("}");
            // BinaryWriter.Write(char[]) encodes the characters with the writer's encoding and
            // adds no length prefix.
            streamWriter.Write(sb.ToString().ToCharArray());
            return true;
        }

        public override string ToString()
        {
            // Shows at most the first 10 entries, one line each as index, numeric ID and text ID.
            var count = ActualValue.Count < 10 ? ActualValue.Count : 10;
            var sb = new System.Text.StringBuilder();

            if (_AssociatedEnums != null)
            {
                for (int i = 0; i < count; ++i)
                {
                    try
                    {
                        sb.AppendFormat("{0}: {1}: {2}\n", i, ActualValue[i].NumericID, ActualValue[i].TextID);
                    }
                    catch (Exception)
                    {
                        // If the first format throws, the line is written again with "Unknown" in
                        // place of the text ID.
                        sb.AppendFormat("{0}: {1}: {2}\n", i, ActualValue[i].NumericID, "Unknown");
                    }
                }
                if (ActualValue.Count > count)
                {
                    // With 14 entries, this appends "...and 4 more values" after the ten listed
                    // lines.
                    sb.AppendFormat("...and {0} more values", ActualValue.Count - count);
                }
            }
            else
            {
                throw new ArgumentNullException("_AssociatedEnums");
            }
            return sb.ToString();
        }
    }
}
