using System;
using BelveTor.Model.Common;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// BufferDictionary DOUBLE Type (DOUBLE). This object represents a DOUBLE type in the Device Dictionary. A DoubleEntry can
    /// contain sub-entries but cannot contain sub-nodes.
    /// </summary>
    public class DoubleObject : DictionaryObject
    {
        private readonly DoubleRange _AllowedRange;
        private readonly double _DefaultValue;
        private readonly int _Precision;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="accessType">The EntryAccess value for this DoubleEntry.</param>
        /// <param name="textID">The string identifier for this DoubleEntry.</param>
        /// <param name="numericID">The numeric identifier for this DoubleEntry.</param>
        /// <param name="resourceID">The resource identifier for this DoubleEntry.</param>
        /// <param name="allowedRange">The allowed range of values for this DoubleEntry</param>
        /// <param name="defaultValue">The default value for this DoubleEntry</param>
        /// <param name="precision">The precision of this DoubleEntry</param>
        public DoubleObject(AccessType accessType, string textID, int numericID, int resourceID, DoubleRange allowedRange,
                           double defaultValue, int precision)
            : base(ObjectType.DOUBLE, accessType, textID, numericID, resourceID)
        {
            // The default must lie inside the allowed range, so a bad dictionary entry fails at
            // construction instead of when the value is used.
            if (!allowedRange.DoesContain(defaultValue))
                throw new ArgumentOutOfRangeException("defaultValue");

            _AllowedRange = allowedRange;
            _DefaultValue = defaultValue;
            // The precision is stored as given and is not checked against the range.
            _Precision = precision;
        }

        /// <summary>
        /// The allowed range values for this DoubleEntry
        /// </summary>
        public DoubleRange AllowedRange
        {
            get { return _AllowedRange; }
        }

        /// <summary>
        /// The default value for this DoubleEntry
        /// </summary>
        public double DefaultValue
        {
            get { return _DefaultValue; }
        }

        /// <summary>
        /// The precision of this DoubleEntry
        /// </summary>
        public int Precision
        {
            get
            {
                return _Precision;
            }
        }
    }
}
