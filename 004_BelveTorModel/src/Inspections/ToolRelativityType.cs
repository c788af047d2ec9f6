namespace BelveTor.Model.Inspections
{   /// <summary>
    /// WATCH CASE ON THIS ENUM.. BEING RESTORED FROM SENSOR USING ENUM.PARSE
    /// PATTERN DOES HAVE TO BE PRESERVED
    /// </summary>
    public enum ToolRelativityType : int
    {
        /// <summary>
        /// Names must match the sensor text exactly because they are restored with Enum.Parse.
        /// </summary>
        NOT_APPLICABLE,
        ABSOLUTE,
        RELATIVE
    };
}
