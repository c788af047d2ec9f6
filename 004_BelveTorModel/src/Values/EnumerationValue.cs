using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Holds an Enumeration Object's Data: one entry of its enumeration set. The binary form is
    /// the entry's 32-bit number, optionally followed by the choice rules (size, version, count,
    /// then number and attribute mask per choice); the text form is the entry's text ID, which is
    /// also what a write sends.
    /// </summary>
    public class EnumerationValue : DataValue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Types

        /// <summary>
        /// One choice of an enumeration and its attribute bits (EnumerationEntry.ENUM_BITS).
        /// </summary>
        public struct EnumerationRule
        {
            public EnumerationRule(ushort val, ushort mask)
            {
                enumValue = val;
                enumMask = mask;
            }

            public ushort enumValue;
            public ushort enumMask;
        }

        /// <summary>
        /// A choice with attribute bits and a float that goes with it (e.g. a sample rate).
        /// </summary>
        public struct EnumerationRuleExSingle
        {
            public EnumerationRuleExSingle(ushort numericValue, ushort attributeBits, float singleValue)
            {
                NumericValue = numericValue;
                AttributeBits = attributeBits;
                SingleValue = singleValue;
            }

            public ushort NumericValue;
            public ushort AttributeBits;
            public float SingleValue;
        }

        #endregion

        #region Ctor

        public EnumerationValue(bool isLocked, EnumerationObject enumerationObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, enumerationObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (enumerationObject == null)
            {
                throw new ArgumentNullException("enumerationObject");
            }

            _EnumerationSet = enumerationObject.EnumerationSet;
            foreach (EnumerationEntry entry in _EnumerationSet)
            {
                _ActualValue = entry;
                break;
            }
            _PendingValue = _ActualValue;
        }

        #endregion

        #region Values

        /// <summary>
        /// All entries of the enumeration, in the set's order.
        /// </summary>
        public IEnumerable<EnumerationEntry> PossibleEntries
        {
            get { return _EnumerationSet; }
        }

        public EnumerationEntry ActualValue
        {
            get { return _ActualValue; }
            private set
            {
                if (_ActualValue != value)
                {
                    _ActualValue = value;
                    FirePropertyChanged("ActualValue");
                }
            }
        }

        /// <summary>
        /// Entries outside the set, or whose choice rule marks them invalid or disabled, are
        /// ignored without an error.
        /// </summary>
        public EnumerationEntry PendingValue
        {
            get { return _PendingValue; }
            set
            {
                if (_PendingValue != value && WithinLimits(value))
                {
                    _PendingValue = value;
                    FirePropertyChanged("PendingValue");
                }
            }
        }

        public bool WithinLimits(EnumerationEntry candidate)
        {
            if (candidate == null || !_EnumerationSet.ContainsEntry(candidate))
            {
                return false;
            }

            ushort mask;
            if (_ChoiceMasks.TryGetValue(candidate.NumericID, out mask))
            {
                return (mask & (ushort)(EnumerationEntry.ENUM_BITS.ENUM_INVALID | EnumerationEntry.ENUM_BITS.ENUM_DISABLED)) == 0;
            }
            return true;
        }

        protected override void OnSynchPendingToActual()
        {
            // The actual value comes from the sensor, so it is taken even when its rule disables it.
            if (_PendingValue != _ActualValue)
            {
                _PendingValue = _ActualValue;
                FirePropertyChanged("PendingValue");
            }
        }

        protected override void OnSynchActualToPending()
        {
            ActualValue = PendingValue;
        }

        public override void ForceNotificationActualValue()
        {
            FirePropertyChanged("ActualValue");
        }

        #endregion

        #region Stream

        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (isBinary)
            {
                if (streamLengthBytes < 4)
                {
                    throw new Exception("Not enough streamLengthBytes for Enumeration");
                }
                int number = streamReader.ReadInt32();
                EnumerationEntry entry = _EnumerationSet[number];
                if (entry == null)
                {
                    throw new Exception(string.Format("{0} is not a value of {1}", number, _EnumerationSet.TextID));
                }
                ActualValue = entry;
                Log.DebugFormat("Binary Enumeration: {0}", entry);

                if (HasLimits)
                {
                    streamReader.ReadUInt16(); // size
                    streamReader.ReadUInt16(); // version
                    uint count = streamReader.ReadUInt32();
                    _ChoiceMasks.Clear();
                    for (uint i = 0; i < count; i++)
                    {
                        EnumerationRule rule = new EnumerationRule(streamReader.ReadUInt16(), streamReader.ReadUInt16());
                        _ChoiceMasks[rule.enumValue] = rule.enumMask;
                    }
                    FirePropertyChanged("Limits");
                }

                return true;
            }

            string text = Encoding.ASCII.GetString(streamReader.ReadBytes(streamLengthBytes)).Trim();
            if (text.Length == 0 || !_EnumerationSet.DoesContain(ref text))
            {
                throw new Exception(string.Format("{0} is not a value of {1}", text, _EnumerationSet.TextID));
            }
            ActualValue = _EnumerationSet[text];
            Log.DebugFormat("Text Enumeration: {0}", text);
            return true;
        }

        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            streamWriter.Write(_PendingValue.TextID.ToCharArray());
            return true;
        }

        #endregion

        public override string ToString()
        {
            return _ActualValue != null ? _ActualValue.TextID : string.Empty;
        }

        #region Member Variables

        private readonly EnumerationSet _EnumerationSet;
        private readonly Dictionary<int, ushort> _ChoiceMasks = new Dictionary<int, ushort>();
        private EnumerationEntry _ActualValue;
        private EnumerationEntry _PendingValue;

        #endregion
    }
}
