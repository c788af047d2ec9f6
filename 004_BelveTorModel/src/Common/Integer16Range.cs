/*
 * An inclusive range of 16-bit integers, fixed once constructed, that tests whether a value or a
 * whole range lies within it and compares by its two bounds.
 */
namespace BelveTor.Model.Common
{
    public struct Integer16Range
    {
        #region Properties

        private readonly short _Lower;

        public short Lower
        {
            get { return _Lower; }
        }

        private readonly short _Upper;

        public short Upper
        {
            get { return _Upper; }
        }

        #endregion

        #region Constructors

        public Integer16Range(short lower, short upper)
        {
            _Lower = lower;
            _Upper = upper;
        }

        #endregion

        #region Inside

        /// <summary>
        /// The shorts are widened to int for the comparison. For [-5, 5], both -5 and 5 pass and 6
        /// fails; with Lower above Upper the range is empty.
        /// </summary>
        public bool DoesContain(short value)
        {
            if (value >= _Lower && value <= _Upper)
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Checking both endpoints is enough when insideRange is ordered. A reversed insideRange
        /// such as [3, 1] is still accepted by [0, 5], because both of its ends fall inside.
        /// </summary>
        public bool DoesContain(Integer16Range insideRange)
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
        /// Two ranges are equal only when both bounds match.
        /// </summary>
        public static bool operator ==(Integer16Range a, Integer16Range b)
        {
            return (a.Lower == b.Lower && a.Upper == b.Upper);
        }
        public static bool operator !=(Integer16Range a, Integer16Range b)
        {
            return (!(a == b));
        }

        public override bool Equals(object obj)
        {
            return (obj is Integer16Range && this == (Integer16Range)obj);
        }

        /// <summary>
        /// Seeded with 17 and multiplied by 23 per bound; unchecked lets the multiply wrap rather
        /// than throw.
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
