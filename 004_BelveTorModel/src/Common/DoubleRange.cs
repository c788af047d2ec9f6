/*
 * A closed interval of doubles whose bounds are fixed when it is built. It answers whether a value
 * or another interval lies inside it, and compares to other ranges by its two bounds. Nothing
 * orders the bounds, so a range built with Lower above Upper contains no value.
 */
namespace BelveTor.Model.Common
{
    public struct DoubleRange
    {
        #region Properties

        private readonly double _Lower;

        public double Lower
        {
            get { return _Lower; }
        }

        private readonly double _Upper;

        public double Upper
        {
            get { return _Upper; }
        }

        #endregion

        #region Constructors

        public DoubleRange(double lower, double upper)
        {
            _Lower = lower;
            _Upper = upper;
        }

        #endregion

        #region Inside

        /// <summary>
        /// Both ends count. For [1.0, 2.0], the values 1.0 and 2.0 return true and 2.5 returns
        /// false. A NaN value fails both comparisons and is never contained.
        /// </summary>
        public bool DoesContain(double value)
        {
            if (value >= _Lower && value <= _Upper)
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Only the inner range's two endpoints are tested, so a range equal to this one counts as
        /// contained.
        /// </summary>
        public bool DoesContain(DoubleRange insideRange)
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
        /// Each bound is compared exactly, so ranges that differ only by rounding are unequal.
        /// </summary>
        public static bool operator ==(DoubleRange a, DoubleRange b)
        {
            return (a.Lower == b.Lower && a.Upper == b.Upper);
        }
        public static bool operator !=(DoubleRange a, DoubleRange b)
        {
            return (!(a == b));
        }

        public override bool Equals(object obj)
        {
            return (obj is DoubleRange && this == (DoubleRange)obj);
        }

        /// <summary>
        /// Mixes the bounds in order as (17*23 + hash(Lower))*23 + hash(Upper). Overflow wraps
        /// instead of throwing, and swapped bounds usually hash differently.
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
