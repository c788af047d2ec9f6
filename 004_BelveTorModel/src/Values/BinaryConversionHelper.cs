namespace BelveTor.BinaryConversions.Helpers
{
    /// <summary>
    /// Sizes in bytes of the fields of the sensor's binary values.
    /// </summary>
    public static class BinaryConversionHelper
    {
        public const int SIZE_OF_INT = sizeof(int);
        public const int SIZE_OF_FLOAT = sizeof(float);
    }
}
