/*
 * A two-valued choice, OMIT or SHOW, for group separators.
 */
namespace BelveTor.Common.Extensions
{
    public enum GroupSeparator { OMIT, SHOW }
}
