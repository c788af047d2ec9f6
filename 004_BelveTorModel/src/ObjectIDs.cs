namespace BelveTor.Model
{
    /// <summary>
    /// Numeric IDs of the device dictionary objects that the program handles by ID (the
    /// dictionary's NumericID of each object; the device dictionary must use the same numbers).
    /// </summary>
    public enum ObjectIDs
    {
        // Multi-table teach inputs: their cells are assigned one by one while a request is pending.
        MEASURED_MT_INPUT_TEACH_0_1_XW = 3001,
        MEASURED_MT_INPUT_TEACH_0_1_YW = 3002,
        MEASURED_MT_INPUT_TEACH_0_1_XM = 3003,
        MEASURED_MT_INPUT_TEACH_0_1_YM = 3004,
        MEASURED_MT_INPUT_TEACH_0_1_ZW = 3005,

        // Shape maker analog inputs assigned by the sensor.
        BOUNDARY_LEVEL_ASSIGNED = 3011,
        FILL_DIFFERENCE_LEVEL_ASSIGNED = 3012,
        FILL_LEVEL_ASSIGNED = 3013,
        BOUNDARY_DIFFERENCE_LEVEL_ASSIGNED = 3014,
    }
}
