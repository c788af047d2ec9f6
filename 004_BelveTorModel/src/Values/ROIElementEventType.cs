/*
 * Cursor actions on an ROI element; values 0 to 5 follow the declaration order.
 */
using BelveTor.Languages;

namespace BelveTor.Model.Values
{
    public enum ROIElementEventType
    {
        CURSOR_OVER_ROI,
        CURSOR_SELECTED_ROI,
        CURSOR_RELEASED_ROI,
        CURSOR_CLICKED_SET_PREVIOUS_SHAPE_TYPE,
        CURSOR_CLICKED_SET_NEXT_SHAPE_TYPE,
        CURSOR_CLICKED_ADD_REMOVE_ICON,
    }
}
