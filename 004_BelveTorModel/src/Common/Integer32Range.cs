/*
 * An inclusive int range with settable bounds that tests membership of a value or another range
 * and compares by its bounds. As a struct it is copied on assignment, so edits made to a copy
 * never reach the original.
 */
namespace BelveTor.Model.Common
{
    public struct Integer32Range
    {
        #region Properties

        private int _Lower;

        public int Lower
        {
            get { return _Lower; }
            set { _Lower = value; }
        }

        private int _Upper;

        public int Upper
        {
            get { return _Upper; }
            set { _Upper = value; }
        }

        #endregion

        #region Constructors

        public Integer32Range(int lower, int upper)
        {
            _Lower = lower;
            _Upper = upper;
        }

        #endregion

        #region Inside

        /// <summary>
        /// For [0, 100], 0 and 100 return true while -1 and 101 return false. Bounds of
        /// int.MinValue or int.MaxValue work, since only comparisons are made.
        /// </summary>
        public bool DoesContain(int value)
        {
            if (value >= _Lower && value <= _Upper)
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// True when both ends of insideRange lie in this range. For example, [10, 20] is inside
        /// [0, 100], while [50, 150] fails on its upper end.
        /// </summary>
        public bool DoesContain(Integer32Range insideRange)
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
        /// Both bounds are compared; Equals and != route through here.
        /// </summary>
        public static bool operator ==(Integer32Range a, Integer32Range b)
        {
            return (a.Lower == b.Lower && a.Upper == b.Upper);
        }
        public static bool operator !=(Integer32Range a, Integer32Range b)
        {
            return (!(a == b));
        }

        public override bool Equals(object obj)
        {
            return (obj is Integer32Range && this == (Integer32Range)obj);
        }

        /// <summary>
        /// The hash is (17*23 + Lower hash)*23 + Upper hash. unchecked keeps large values from
        /// raising OverflowException even in checked builds.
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
