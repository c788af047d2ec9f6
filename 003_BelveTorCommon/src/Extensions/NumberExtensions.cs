using System.Globalization;

namespace BelveTor.Common.Extensions
{
    /// <summary>
    /// Display text of floating point numbers.
    /// </summary>
    public static class NumberExtensions
    {
        /// <summary>
        /// The value with decimalPrecision decimals in the current culture, with or without group
        /// separators.
        /// </summary>
        public static string ToStringForDisplay(this double value, GroupSeparator groupSeparator = GroupSeparator.OMIT, int decimalPrecision = 0)
        {
            var format = (groupSeparator == GroupSeparator.SHOW ? "N" : "F") + decimalPrecision.ToString(CultureInfo.InvariantCulture);
            return value.ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The value with decimalPrecision decimals in the current culture, with or without group
        /// separators.
        /// </summary>
        public static string ToStringForDisplay(this float value, GroupSeparator groupSeparator = GroupSeparator.OMIT, int decimalPrecision = 0)
        {
            var format = (groupSeparator == GroupSeparator.SHOW ? "N" : "F") + decimalPrecision.ToString(CultureInfo.InvariantCulture);
            return value.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
