/*
 * Five states starting at 1, so the default value 0 matches none of them.
 */
namespace BelveTor.Model.UserProfiles
{
    public enum USER_CLASS_STATE
    {
        ConstUnchecked = 1,
        ConstChecked,
        AvailableUnchecked,
        AvailableChecked,
        UnavailableUnchecked
    };
}
