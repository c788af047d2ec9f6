/*
 * A closed interval of floats with settable bounds that answers membership for a value or another
 * interval and compares by its bounds. Being a struct, it is copied on assignment, so setting
 * Lower or Upper on a copy leaves the original unchanged.
 */
namespace BelveTor.Model.Common
{
    public struct FloatRange
    {
        #region Properties

        private float _Lower;

        public float Lower
        {
            get { return _Lower; }
            set { _Lower = value; }
        }

        private float _Upper;

        public float Upper
        {
            get { return _Upper; }
            set { _Upper = value; }
        }

        #endregion

        #region Constructors

        public FloatRange(float lower, float upper)
        {
            _Lower = lower;
            _Upper = upper;
        }

        #endregion

        #region Inside

        /// <summary>
        /// Inclusive at both ends: [0, 10] contains 0 and 10 but not 10.5. If Lower exceeds Upper,
        /// no value is contained.
        /// </summary>
        public bool DoesContain(float value)
        {
            if (value >= _Lower && value <= _Upper)
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Only the two endpoints of insideRange are checked.
        /// </summary>
        public bool DoesContain(FloatRange insideRange)
        {
            if (DoesContain(insideRange.Lower) && DoesContain(insideRange.Upper))
            {
                return (true);
            }
            return (false);
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Both bounds are compared with exact float equality; Equals and != route through this
        /// operator.
        /// </summary>
        public static bool operator ==(FloatRange a, FloatRange b)
        {
            return (a.Lower == b.Lower && a.Upper == b.Upper);
        }
        public static bool operator !=(FloatRange a, FloatRange b)
        {
            return (!(a == b));
        }

        public override bool Equals(object obj)
        {
            return (obj is FloatRange && this == (FloatRange)obj);
        }

        /// <summary>
        /// Combines the hashes as (17*23 + hash(Lower))*23 + hash(Upper) in unchecked arithmetic,
        /// so overflow wraps rather than throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = 17;
                hashCode = (hashCode * 23) + Lower.GetHashCode();
                hashCode = (hashCode * 23) + Upper.GetHashCode();
                return (hashCode);
            }
        }

        #endregion
    }
}
