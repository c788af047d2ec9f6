namespace BelveTor.Model.Values
{
    /// <summary>
    /// Marks the values that hold a tool's region(s) of interest, so that a tool can gather them
    /// from its inputs.
    /// </summary>
    public interface IROIDataValue
    {
    }
}
