namespace BelveTor.Model.Common
{
    /// <summary>
    /// An X/Y position in double precision, (0, 0) by default. X, Y, Set and the change notice
    /// come from Polygon, the existing X/Y pair; this adds the copy constructor and DoesMatch.
    /// </summary>
    public class XYPoint : Polygon
    {
        public XYPoint()
        { }

        public XYPoint(double x, double y)
            : base(x, y)
        { }

        /// <summary>
        /// Copies the coordinates of other; the two points share nothing afterwards.
        /// </summary>
        public XYPoint(XYPoint other)
            : base(other.X, other.Y)
        { }

        /// <summary>
        /// True when both coordinates are exactly equal.
        /// </summary>
        public bool DoesMatch(XYPoint other)
        {
            return other != null && X == other.X && Y == other.Y;
        }
    }
}
