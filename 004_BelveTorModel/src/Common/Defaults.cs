/*
 * Holds two shared static size limits, 1600 wide and 1200 high, that are read-only once set.
 */
namespace BelveTor.Model.Common
{
    public class Defaults
    {
        #region defines
        public static readonly int MAX_FOV_WIDTH = 1600;
        public static readonly int MAX_FOV_HEIGHT = 1200;

        #endregion defines
    }
}
