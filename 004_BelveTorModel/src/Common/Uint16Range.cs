/*
 * An inclusive range of unsigned 16-bit values with settable bounds that tests whether a value or
 * another range lies within it and compares by its two bounds. Being a struct, it is copied on
 * assignment, so edits to a copy leave the original unchanged.
 */
namespace BelveTor.Model.Common
{
    public struct Uint16Range
    {
        #region Properties

        private ushort _Lower;

        public ushort Lower
        {
            get { return _Lower; }
            set { _Lower = value; }
        }

        private ushort _Upper;

        public ushort Upper
        {
            get { return _Upper; }
            set { _Upper = value; }
        }

        #endregion

        #region Constructors
        public Uint16Range(ushort lower, ushort upper)
        {
            _Lower = lower;
            _Upper = upper;
        }

        #endregion

        #region Inside

        /// <summary>
        /// For [0, 65535] every ushort is contained. For [10, 20], 10 and 20 pass and 9 fails;
        /// Lower above Upper leaves the range empty.
        /// </summary>
        public bool DoesContain(ushort value)
        {
            if (value >= _Lower && value <= _Upper)
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Only the endpoints are tested: [12, 18] is inside [10, 20], while [5, 15] is not.
        /// </summary>
        public bool DoesContain(Uint16Range insideRange)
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
        /// Both bounds must match; Equals and != route through this operator.
        /// </summary>
        public static bool operator ==(Uint16Range a, Uint16Range b)
        {
            return (a.Lower == b.Lower && a.Upper == b.Upper);
        }
        public static bool operator !=(Uint16Range a, Uint16Range b)
        {
            return (!(a == b));
        }

        public override bool Equals(object obj)
        {
            return (obj is Uint16Range && this == (Uint16Range)obj);
        }

        /// <summary>
        /// Computes (17*23 + hash(Lower))*23 + hash(Upper), with unchecked letting overflow wrap.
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
