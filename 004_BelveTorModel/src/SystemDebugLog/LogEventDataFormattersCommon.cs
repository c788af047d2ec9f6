using System;
using System.Text;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Common.Extensions;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model.SystemDebugLog
{
    /// <summary>
    /// Provides common functions to format log entry data for display.
    /// Contains some specific logic for formatting. Others do not
    /// because they use a very unique specialized language.
    /// </summary>
    public static partial class LogEventDataFormatters
    {
        /// <summary>
        /// Shape IDs read from the first 32-bit field of a 2D region payload. Values count up from
        /// 0, so the order of the members must match the device's numbering.
        /// </summary>
        enum ShapeTypeID
        {
            NIL_SHAPE       = 0,        ///< Defines an unsupported shape.
            BOX_SHAPE,                  ///< Defines a 2D rectangular shape that may be rotated.
            INT_BOX_SHAPE,              ///< Defines a 2D rectangular shape that is never rotated.
            RECTANGLE_SHAPE,            ///< Defines a rectangular shape that is never rotated.
            CIRCLE_SHAPE,               ///< Defines a circular shape.
            ELLIPSE_SHAPE,              ///< Defines an oval (ellispe) shape.
            POLYGON_SHAPE               ///< Defines a polygon shape based upon Points
        };
        /// <summary>
        /// Path IDs are explicit and sparse (100, 120), so any value not listed here, including 0,
        /// makes RoiPath return null.
        /// </summary>
        enum PathShapeType
        {
            PATH_SHAPE_UNDEFINED          = 0,   ///< Undefined ShapeType.
            PATH_SHAPE_LINE_WITH_WIDTH    = 100, ///< x, y (upper left), x, y (lower right), line width A line with a given width. x and y correspond to (0, 0) in an image or map.
            PATH_SHAPE_ARC_WITH_WIDTH     = 120, ///< x, y, radius, start angle, sweep angle, line width. A partial arc with a given width
        }

        /// <summary>
        /// Determines if the data is at least a minimum length
        /// </summary>
        private static bool CheckLength(byte[] data, int minLength)
        {
            // wasn't provided with the data
            if (data == null)
                return false;
            // not enough data for this data type
            if ( data.Length < minLength)
                return false;
            // Data of exactly minLength bytes passes. Callers index up to minLength - 1 with the
            // data's byte order, so minLength must cover the last field they read.
            return true;
        }

        #region Generic Data Formatters
        /// <summary>
        /// Formats data when there is nothing to convert.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>A string indicating there is no data.</returns>
        public static string None(LogEntry entry)
        {
            // Null means no text rather than empty text, which is the same result the other
            // formatters give for short data.
            return null; // no additional data
        }

        /// <summary>
        /// Formats data as an 32 bit Integer.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>A string representing the 32 bit Integer.</returns>
        public static string Integer32(LogEntry entry)
        {
            // validate we have enough data
            if (! CheckLength(entry.Data, 4))
                return null;

            // int
            string value = BitConverter.ToInt32(entry.Data, 0).ToString();

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            // With a non-zero VciId the value gets the localized VCI label in front, for example
            // "VCI 42". Every formatter that adds this label applies it after formatting.
            return value;
        }

        /// <summary>
        /// Formats data as an Float (32 bit decimal).
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>A string representing the float (decimal).</returns>
        public static string Decimal(LogEntry entry)
        {
            // validate we have enough data
            if (! CheckLength(entry.Data, 4))
                return null;

            // Float
            const int decimalLength = 0;
            // decimalLength of 0 is passed as the second argument of ToStringForDisplay. The
            // "{0:s}" format has no effect on an argument that is already a string.
            string value = String.Format("{0:s}", BitConverter.ToSingle(entry.Data, 0).ToStringForDisplay(0, decimalLength));

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            return value;
        }

        /// <summary>
        /// Formats data as a Unicode null terminated string.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>Null terminated string</returns>
        public static string StringUnicode(LogEntry entry)
        {
            // Encoding.Unicode is UTF-16 little-endian, so each character takes two bytes.
            return StringNullTerminated(entry.Data, Encoding.Unicode);
        }

        /// <summary>
        /// Formats data as a ASCII null terminated string.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>Null terminated string</returns>
        public static string StringAscii(LogEntry entry)
        {
            return StringNullTerminated(entry.Data, Encoding.ASCII);
        }

        /// <summary>
        /// Formats data as a null terminated string.
        /// </summary>
        /// <param name="data">Date to format</param>
        /// <param name="encoding">How to convert the null terminated string.</param>
        /// <returns>Null terminated string</returns>
        public static string StringNullTerminated(byte[] data, Encoding encoding)
        {
            // A null array passes length 0 here, and the overload below then returns null through
            // CheckLength.
            return StringNullTerminated(data, encoding, 0, data == null ? 0 : data.Length);
        }

        /// <summary>
        /// Formats data as a null terminate string
        /// </summary>
        /// <param name="data">The data to convert.</param>
        /// <param name="encoding">How to convert the string.</param>
        /// <param name="offset">Start of where to convert.</param>
        /// <param name="length">Length to convert</param>
        /// <returns>A String</returns>
        public static string StringNullTerminated(byte[] data, Encoding encoding, int offset, int length)
        {
            // validate we have enough data
            if (! CheckLength(data, offset))
                return null;

            // string
            String text = encoding.GetString(data, offset, length);
            // find end of string
            int index = text.IndexOf('\0');
            // return the string until the end of string
            if (index != -1)
            {
                // Text after the first NUL is dropped, so padding after the terminator never
                // shows.
                return text.Substring(0, index);
            }
            // null string wasn't found, indicate it's truncated
            else
            {
                // No terminator was found within the given range, so "..." is added to show the
                // text may be cut off.
                return String.Format("{0}...",text);
            }
        }
        #endregion
    }
}
