using BelveTor.Model.Common;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// DeviceDictionary DOUBLE RANGE Entry Type (DOUBLE_RANGE). The DoubleRangeEntry contains a <see cref="DoubleRange"/> object. A
    /// DoubleRangeEntry can contain sub-entries but cannot contain sub-nodes.
    /// </summary>
    public class DoubleRangeObject : DictionaryObject
    {
        private readonly DoubleRange _AllowedRange;
        private readonly DoubleRange _DefaultValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public DoubleRangeObject(AccessType accessType, string textID, int numericID, int resourceID, DoubleRange allowedRange, DoubleRange defaultValue)
            : base(ObjectType.DOUBLE_RANGE, accessType, textID, numericID, resourceID)
        {
            // The whole default range must fit inside the allowed range, checked through
            // DoubleRange.DoesContain with a range argument. A violation throws a plain Exception,
            // not an ArgumentOutOfRangeException.
            _AllowedRange = allowedRange;
            if (!_AllowedRange.DoesContain(defaultValue))
                throw new System.Exception("Default Value outside allowed range");
            _DefaultValue = defaultValue;
        }

        /// <summary>
        /// The allowed range of values for this DoubleRangeEntry
        /// </summary>
        public DoubleRange AllowedRange
        {
            get { return _AllowedRange; }
        }
        /// <summary>
        /// The default value for this DoubleRangeEntry
        /// </summary>
        public DoubleRange DefaultValue
        {
            get { return _DefaultValue; }
        }
    }
}
