using System;
using System.Text;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Common.Extensions;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model.SystemDebugLog
{
    public static partial class LogEventDataFormatters
    {
                #region Special Kniovy Data Formatters
        /// <summary>
        /// Formats a Bool with a knowvlegde of the false case. (e.g. On/Off, Auto/Manual)
        /// </summary>
        /// <param name="entry">The LogEntry.</param>
        /// <returns>string representing the bool.</returns>
        public static string Bool(LogEntry entry)
        {
            // validate we have enough data (bool + char)
            if (! CheckLength(entry.Data, 3))
                return null;

            // bool
            bool flag = BitConverter.ToBoolean(entry.Data, 0);
            // false case
            char falseCase = BitConverter.ToChar(entry.Data, 1);

            // Starts empty, but every branch below assigns a localized word, so the result is
            // never empty unless localization returns empty.
            string value = "";
            // flag: false
            if (!flag)
            {
                //falseCase: off/manual
                if (falseCase == 0)
                    value = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.OFF);
                //falseCase: ban/close
                else
                    value = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.CLOSE);
            }
            // flag: true
            else
            {
                // falseCase: on/auto
                if (falseCase == 0)
                    value = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.ON);
                // falseCase: allow/open
                else
                    value = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.OPEN);
            }

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            // Byte 0 is the flag and bytes 1-2 are a UTF-16 char that picks the wording. 0 gives
            // Off/On, and any other value gives Close/Open.
            return value;
        }

        /// <summary>
        /// Formats data as an 16 bit Integer.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>A string representing the 16 bit Integer.</returns>
        public static string Integer16(LogEntry entry)
        {
            // validate we have enough data
            if (! CheckLength(entry.Data, 2))
                return null;

            // int
            string value = BitConverter.ToInt16(entry.Data, 0).ToString();

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            // Byte order follows BitConverter, which uses the machine's native order
            // (little-endian on the usual .NET hosts).
            return value;
        }

        /// <summary>
        /// Formats data as an Integer and a 32 bit Integer
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>A string representing the 32 bit Integers.</returns>
        public static string Integer32Pair(LogEntry entry)
        {
            // validate we have enough data
            if (! CheckLength(entry.Data, 8))
                return null;

            // ints
            int num1 = BitConverter.ToInt32(entry.Data, 0);
            int num2 = BitConverter.ToInt32(entry.Data, 4);
            // Output looks like "[3, -7]", with the first int from bytes 0-3 and the second from
            // bytes 4-7.
            string value = String.Format("[{0}, {1}]", num1, num2);

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            return value;
        }

        /// <summary>
        /// Formats data as a Pair of Floats (32-bit).
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>A string representing the Floats (decimal).</returns>
        public static string DecimalPair(LogEntry entry)
        {
            // validate we have enough data
            if (! CheckLength(entry.Data, 8))
                return null;

            // Floats
            float num1 = BitConverter.ToSingle(entry.Data, 0);
            float num2 = BitConverter.ToSingle(entry.Data, 4);

            const int decimalLength = 0;
            // Both floats use the same zero decimalLength as Decimal, so the pair reads like two
            // Decimal values.
            string value = String.Format("[{0:s}, {1:s}]", num1.ToStringForDisplay(0,decimalLength), num2.ToStringForDisplay(0,decimalLength));

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            return value;
        }

        /// <summary>
        /// Converts an enumerator into its language text.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry to convert.</param>
        /// <returns>The translated text for the enumerator.</returns>
        public static string Enum(LogEntry entry)
        {
            // There is no payload check: the text comes only from the entry's custom text key, so
            // empty Data still produces text.
            string value = LocalizationConverter.ConvertTextKey(entry.CustomTypeTextKey);

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            return value;
        }

        /// <summary>
        /// Converts a Region of Interest 2D (data: shape type and points) into its language text.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry to convert.</param>
        /// <returns>The translated text for the roi rep or null if shape type is not supported.</returns>
        public static string Roi2D(LogEntry entry)
        {
            // validate we have enough data (shapetype, point) a point is two floats
            if (! CheckLength(entry.Data, 24))
                return null;

            // The 24-byte minimum covers the ID plus five floats, which is the largest layout used
            // (rectangle and ellipse read up to offset 20).
            string data = "";
            // read ID
            ShapeTypeID shapeId = (ShapeTypeID)BitConverter.ToInt32(entry.Data, 0);

            switch (shapeId)
            {
                // box
                case ShapeTypeID.BOX_SHAPE:
                    // Box, int box and polygon show only the localized shape name. Their
                    // coordinates are not read.
                    data = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.BOX_SHAPE);
                    break;
                case ShapeTypeID.INT_BOX_SHAPE:
                    data = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.INT_BOX_SHAPE);
                    break;
                case ShapeTypeID.RECTANGLE_SHAPE: // x, y, width, height, angle
                {
                    // The angle comes first in the payload at offset 4, but it is the last
                    // argument to the localized format, which takes x, y, width, height, angle.
                    float angle = BitConverter.ToSingle(entry.Data, 4);
                    float x = BitConverter.ToSingle(entry.Data, 8);
                    float y = BitConverter.ToSingle(entry.Data, 12);
                    float width = BitConverter.ToSingle(entry.Data, 16);
                    float height = BitConverter.ToSingle(entry.Data, 20);
                    // rectangle: x, y, width, height, angle
                    data = String.Format(LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.RECT_SHAPE), x, y, width, height, angle);
                    break;
                }
                case ShapeTypeID.CIRCLE_SHAPE:
                {
                    // A circle uses only bytes 4-15. The rest of the 24 required bytes are
                    // ignored.
                    float x = BitConverter.ToSingle(entry.Data, 4);
                    float y = BitConverter.ToSingle(entry.Data, 8);
                    float radius = BitConverter.ToSingle(entry.Data, 12);
                    data = String.Format(LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.CIRCLE_SHAPE), x, y, radius);
                    break;
                }
                case ShapeTypeID.ELLIPSE_SHAPE: // x, y, width, height, angle
                {
                    float angle = BitConverter.ToSingle(entry.Data, 4);
                    float x = BitConverter.ToSingle(entry.Data, 8);
                    float y = BitConverter.ToSingle(entry.Data, 12);
                    float width = BitConverter.ToSingle(entry.Data, 16);
                    float height = BitConverter.ToSingle(entry.Data, 20);
                    data = String.Format(LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.OVAL_SHAPE), x, y, width, height, angle);
                    break;
                }
                case ShapeTypeID.POLYGON_SHAPE:
                    data = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.POLYGON_SHAPE);
                    break;
                // Unknown IDs, and NIL_SHAPE (0), give null instead of text.
                default:
                    // shape is unknown
                    return null;
            }

            return data;
        }


        /// <summary>
        /// Converts a Region of Interest 2D (data: path type and points) into its language text.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry to convert.</param>
        /// <returns>The translated text for the path rep or null if path type is not supported.</returns>
        public static string RoiPath(LogEntry entry)
        {
            // validate we have enough data (pathtype, point) a point is two floats
            if (! CheckLength(entry.Data, 24))
                return null;

            // The line layout ends at offset 24 (four floats plus a uint width). The arc reads a
            // float at offset 24, so a 24-byte payload is enough for a line but not for an arc.
            string data = "";
            // read ID
            PathShapeType shapeId = (PathShapeType)BitConverter.ToInt32(entry.Data, 0);

            switch (shapeId)
            {
                case PathShapeType.PATH_SHAPE_LINE_WITH_WIDTH: // x1, y1, x2, y2, line width
                {
                    float x1 = BitConverter.ToSingle(entry.Data, 4);
                    float y1 = BitConverter.ToSingle(entry.Data, 8);
                    float x2 = BitConverter.ToSingle(entry.Data, 12);
                    float y2 = BitConverter.ToSingle(entry.Data, 16);
                    // The line width is read as an unsigned integer here, while the arc's width
                    // below is a float.
                    uint width = BitConverter.ToUInt32(entry.Data, 20);
                    data = String.Format(LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.PATH_SHAPE_LINE), x1, y1, x2, y2, width);
                    break;
                }
                case PathShapeType.PATH_SHAPE_ARC_WITH_WIDTH: // x, y, radius, start angle, sweep angle
                {
                    float x = BitConverter.ToSingle(entry.Data, 4);
                    float y = BitConverter.ToSingle(entry.Data, 8);
                    float radius = BitConverter.ToSingle(entry.Data, 12);
                    float startAngle = BitConverter.ToSingle(entry.Data, 16);
                    float sweepAngle = BitConverter.ToSingle(entry.Data, 20);
                    // The width is bytes 24-27, beyond the 24-byte minimum checked above, so the
                    // arc needs 28 bytes.
                    if (! CheckLength(entry.Data, 28))
                        return null;
                    float lineWidth = BitConverter.ToSingle(entry.Data, 24);
                    data = String.Format(LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.PATH_SHAPE_ARC), x, y, radius, startAngle, sweepAngle, lineWidth);
                    break;
                }
                default:
                    // path shape is unknown
                    return null;
            }

            return data;
        }

        /// <summary>
        /// Converts a roi bead point structure into its language text.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry to convert.</param>
        /// <returns>The translated text for the bead point.</returns>
        public static string RoiBead(LogEntry entry)
        {
            // validate we have enough data (point), a point is two floats
            if (! CheckLength(entry.Data, 12))
                return null;

            // When the 12-byte check passes, the result is an empty string, not null and not point
            // text.
            return "";
        }


        /// <summary>
        /// Formats data as an 32 bit Unsigned Integer.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>A string representing the 32 bit Unsigned Integer.</returns>
        public static string UnsignedInteger32(LogEntry entry)
        {
            // validate we have enough data
            if (! CheckLength(entry.Data, 4))
                return null;

            // int
            string value = BitConverter.ToUInt32(entry.Data, 0).ToString();

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            return value;
        }

        /// <summary>
        /// Formats data as an 16 bit Unsigned Integer.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>A string representing the 16 bit Unsigned Integer.</returns>
        public static string UnsignedInteger16(LogEntry entry)
        {
            // validate we have enough data
            if (! CheckLength(entry.Data, 2))
                return null;

            // int
            string value = BitConverter.ToUInt16(entry.Data, 0).ToString();

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            return value;
        }


        /// <summary>
        /// Formats data as an 32 bit Unsigned Integers.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>A string representing the 32 bit Unsigned Integers.</returns>
        public static string UnsignedInteger32Pair(LogEntry entry)
        {
            // validate we have enough data
            if (! CheckLength(entry.Data, 8))
                return null;

            // ints
            uint num1 = BitConverter.ToUInt32(entry.Data, 0);
            uint num2 = BitConverter.ToUInt32(entry.Data, 4);
            // Output looks like "[4000000000, 1]". Reading as unsigned means values at or above
            // 2^31 do not print as negative.
            string value = String.Format("[{0}, {1}]", num1, num2);

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            return value;
        }

        /// <summary>
        /// Formats data as ModelNodeReferenceType
        /// Expected data:
        /// UINT32, UINT32, UINT32
        /// where node type is the custom textkey list.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>string representing the node type and node id.</returns>
        public static string NodeReference(LogEntry entry)
        {
            // validate we have enough data (nodeId, nodeInstanceId, nodeType)
            if (! CheckLength(entry.Data, 12))
                return null;

            // The payload order is nodeId (0), instance (4), type (8). Only the node id and
            // the custom text key appear in the text.
            uint nodeInstanceId = BitConverter.ToUInt32(entry.Data, 4);
            uint nodeId = BitConverter.ToUInt32(entry.Data, 0);
            uint nodeType = BitConverter.ToUInt32(entry.Data, 8);

            string value = String.Format(LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.NODE_NAME), nodeId, LocalizationConverter.ConvertTextKey(entry.CustomTypeTextKey));
            // An all-zero reference replaces the formatted text with the localized "none".
            if (nodeId == 0 && nodeInstanceId == 0 && nodeType == 0)
                value = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.NONE);

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);

            return value;
        }


        /// <summary>
        /// Formats data as a ModelNodeReferenceByNameType.
        /// Data: ID, Instance, Index (int), (name)
        /// Enum: Type
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>string representing the node type and node name, also id and index if included.</returns>
        public static string NodeReferenceByName(LogEntry entry)
        {
            // validate we have enough data (nodeId, nodeInstanceId, indx)
            if (! CheckLength(entry.Data, 12))
                return null;

            uint nodeInstanceId = BitConverter.ToUInt32(entry.Data, 4);
            uint nodeId = BitConverter.ToUInt32(entry.Data, 0);
            int index = BitConverter.ToInt32(entry.Data, 8);
            // The name starts at byte 12 and reads 90 UTF-16 characters (180 bytes).
            string name = StringNullTerminated(entry.Data, Encoding.Unicode, 12, 90*2);
            string value;
            // A negative index means there is no index, so the format without an index is used.
            if (index < 0)
            {
                value = String.Format(LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.NODE_NAMEOPid), name,LocalizationConverter.ConvertTextKey(entry.CustomTypeTextKey));
            }
            else
            {
                value = String.Format(LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.NODE_NAMEOPid_IDX), name,LocalizationConverter.ConvertTextKey(entry.CustomTypeTextKey),index);
            }


            // "None" is shown only when both IDs are zero and the name is empty.
            if (nodeId == 0 && nodeInstanceId == 0)
                if (name == null || name.Length == 0)
                    value = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.NONE);

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);
            return value;
        }

        /// <summary>
        /// Formats data as a MeasurementToolNodeReferenceType
        /// Data: NrNodeId, PrNodeInstanceId, MeasurementToolLogId, NodeType, name
        /// Enum: NodeType
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>string representing the node type and node name, also id and index if included.</returns>
        public static string MeasureToolNodeReference(LogEntry entry)
        {
            // validate we have enough data (nodeId, nodeInstanceId, measureId, measureInstanceId)
            if (! CheckLength(entry.Data, 16))
                return null;

            
            uint nodeId = BitConverter.ToUInt32(entry.Data, 0);
            uint nodeInstanceId = BitConverter.ToUInt32(entry.Data, 4);
            uint measureId=BitConverter.ToUInt32(entry.Data, 8);
            uint measureInstanceId=BitConverter.ToUInt32(entry.Data, 12);
            // Same name field as NodeReferenceByName, but it starts at byte 16 after the two
            // measurement IDs: 180 bytes, or 90 characters.
            string name = StringNullTerminated(entry.Data, Encoding.Unicode, 16, 180);
            string value;
            string meas = string.Format("{0}::{1}", measureId, measureInstanceId);
            // This overwrites the "id::instance" text built on the line above, so only the
            // localized custom type reaches the output.
            meas = LocalizationConverter.ConvertTextKey(entry.CustomTypeTextKey);
            value = String.Format(LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.NODE_NAMEOPid), name, meas);


            // The measurement IDs are not part of the "none" test. Only the node IDs and the name
            // count.
            if (nodeId == 0 && nodeInstanceId == 0)
                if (name == null || name.Length == 0)
                    value = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.NONE);

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);
            return value;
        }
        

        /// <summary>
        /// Formats RPN operand list data as a string.
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>Localized RPN data.</returns>
        static public string OperandList(LogEntry entry)
        {
            // The operand bytes are not decoded. Every entry shows the same localized label.
            return LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.RPN_EXPRESSION);
        }

        /// <summary>
        /// Formats data as transform rep.
        /// UINT32 - transform context
        /// Float(32) scaled units per pixel
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>Transform rep.</returns>
        public static string TransformScaledUnits(LogEntry entry)
        {
            // validate we have enough data (transform context + 32 bit float) 
            if (! CheckLength(entry.Data, 8))
                return null;

            // The first uint is cast straight to UnitsType with no range check before ConvertEnum.
            UnitsType context = (UnitsType)BitConverter.ToUInt32(entry.Data, 0);
            float unitsPerPixel = BitConverter.ToSingle(entry.Data, 4);

            string formatText = LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.UNIT_TO_PIXEL_FORMAT);

            string type = LocalizationConverter.ConvertEnum(context);
            // The localized format receives the unit name first, then the units-per-pixel float.
            string value = string.Format(formatText, type, unitsPerPixel);

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);
            return value;
        }

        /// <summary>
        /// Formats data as precision digits. 
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>Formated data.</returns>
        public static string PrecisionDecimalDigits(LogEntry entry)
        {
            // validate we have enough data 
            if (! CheckLength(entry.Data, 2))
                return null;

            // data is unsigned short
            ushort digits = BitConverter.ToUInt16(entry.Data, 0);

            // With a non-zero VciId the line below formats the raw digits again after the VCI
            // label, rather than reusing this string.
            string value = string.Format("{0}", digits);

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), digits);
            return value;
        }

        /// <summary>
        /// Formats data as a DIO instance - includes Ids Enums and Masks
        /// </summary>
        /// <param name="entry">The MemoryCoreLogEntry.</param>
        /// <returns>Formated data.</returns>
        public static string DIO(LogEntry entry)
        {
            // validate we have enough data
            if (! CheckLength(entry.Data, 24))
                return null;

            // data is unsigned int
            uint ID = BitConverter.ToUInt32(entry.Data, 0);
            // Bytes 8-23 are included in the length check but are not read. The four localized
            // texts come from the entry's text key list.
            uint Instance = BitConverter.ToUInt32(entry.Data, 4);
            // Check we have enough texkeylist.
            if (4 != entry.CustomTextKeyList.Count)
                return null;

            // The localized DIO format takes six arguments: ID, instance, then four texts in list
            // order.
            string value = String.Format(LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.DIO), 
                ID,
                Instance,
                LocalizationConverter.ConvertTextKey(entry.CustomTextKeyList[0]),
                LocalizationConverter.ConvertTextKey(entry.CustomTextKeyList[1]),
                LocalizationConverter.ConvertTextKey(entry.CustomTextKeyList[2]),
                LocalizationConverter.ConvertTextKey(entry.CustomTextKeyList[3])
                );

            // VCI
            if (entry.VciId != 0)
                value = String.Format("{0} {1}", LocalizationConverter.ConvertTextKey((TextKey)HostTextKeys.VCI), value);
            return value;
        }

        #endregion
    }
}
