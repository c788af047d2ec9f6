namespace BelveTor.Model.Values
{
    /// <summary>
    /// Member IDs of a barcode result array entry, one-based in the order of the BCRResultArray
    /// type definition.
    /// </summary>
    public enum AggregateMemberId
    {
        Length = 1,
        Type = 2,
        ScanGrade = 3
    }
}
