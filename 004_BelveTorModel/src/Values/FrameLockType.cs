/*
 * Frame lock modes; NONE is 0 and so is also the default value.
 */
using BelveTor.Languages;

namespace BelveTor.Model.Values
{
    public enum FrameLockType
    {
        NONE,
        BACKGROUND_PREVIEW,
        BACKGROUND_TEACH
    };
}
