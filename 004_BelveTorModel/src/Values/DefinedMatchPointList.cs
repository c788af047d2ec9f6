namespace BelveTor.Model.Values
{
    /// <summary>
    /// Member IDs of a match point list, one-based in the order of the MatchPointList type
    /// definition.
    /// </summary>
    public enum DefinedMatchPointList
    {
        centerX = 1,
        centerY = 2,
        rotationDegrees = 3,
        quality = 4
    }
}
