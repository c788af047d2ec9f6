namespace BelveTor.Model.Inspections
{  
    /// <summary>
    /// ALLOWED is 0 and so is the default; every other member names the reason a tool cannot be
    /// added.
    /// </summary>
    public enum AddToolRuleType : int
    {
        ALLOWED,
        NOT_ALLOWED_SINGLETON,
        NOT_ALLOWED_LICENSE_REQUIRED,
        NOT_ALLOWED_MAX_TOOLS_REACHED,
        NOT_ALLOWED_MAX_INSTANCES_REACHED,
        NOT_ALLOWED_LOW_SENSOR_MEMORY,
        /// <summary>
        /// The sensor does not offer the tool and gives no reason, so the availability text is the
        /// unknown one.
        /// </summary>
        NOT_AVAILABLE,
        /// <summary>
        /// The tool may be added once; the toolbox's own rule for its tools until the sensor's
        /// list of addable tools arrives.
        /// </summary>
        ADD_ONLY_ONCE
    }
}
