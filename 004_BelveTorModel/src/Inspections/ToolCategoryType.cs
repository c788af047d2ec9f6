namespace BelveTor.Model.Inspections
{
    /// <summary>
    /// WATCH CASE ON THIS ENUM.. BEING RESTORED FROM SENSOR USING ENUM.PARSE
    /// PATTERN DOES HAVE TO BE PRESERVED
    /// </summary>
    public enum ToolCategoryType : int
    {
        /// <summary>
        /// Member names are parsed from text sent by the sensor, so renaming or changing case
        /// breaks restore.
        /// </summary>
        IMAGE,
        LOCATION,
        VISION,
        ANALYSIS,
        COMMUNICATIONS
    };
}
