using BelveTor.Languages;

namespace BelveTor.Model
{
    /// <summary>
    /// Text keys of the texts the host (this program) formats itself, such as the system log data
    /// formatters. Each member has the value of the TextKey of the same name, so a cast to TextKey
    /// gives that key.
    /// </summary>
    public enum HostTextKeys
    {
        VCI = (int)TextKey.VCI,
        OFF = (int)TextKey.OFF,
        ON = (int)TextKey.ON,
        CLOSE = (int)TextKey.CLOSE,
        OPEN = (int)TextKey.OPEN,
        NONE = (int)TextKey.NONE,
        BOX_SHAPE = (int)TextKey.BOX_SHAPE,
        INT_BOX_SHAPE = (int)TextKey.INT_BOX_SHAPE,
        RECT_SHAPE = (int)TextKey.RECT_SHAPE,
        CIRCLE_SHAPE = (int)TextKey.CIRCLE_SHAPE,
        OVAL_SHAPE = (int)TextKey.OVAL_SHAPE,
        POLYGON_SHAPE = (int)TextKey.POLYGON_SHAPE,
        PATH_SHAPE_LINE = (int)TextKey.PATH_SHAPE_LINE,
        PATH_SHAPE_ARC = (int)TextKey.PATH_SHAPE_ARC,
        NODE_NAME = (int)TextKey.NODE_NAME,
        NODE_NAMEOPid = (int)TextKey.NODE_NAMEOPid,
        NODE_NAMEOPid_IDX = (int)TextKey.NODE_NAMEOPid_IDX,
        RPN_EXPRESSION = (int)TextKey.RPN_EXPRESSION,
        UNIT_TO_PIXEL_FORMAT = (int)TextKey.UNIT_TO_PIXEL_FORMAT,
        DIO = (int)TextKey.DIO,
    }
}
