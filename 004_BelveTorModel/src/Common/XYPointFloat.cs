namespace BelveTor.Model.Common
{
    /// <summary>
    /// An X/Y position in single precision, (0, 0) by default.
    /// </summary>
    public class XYPointFloat
    {
        public float X { get; set; }
        public float Y { get; set; }
    }
}
