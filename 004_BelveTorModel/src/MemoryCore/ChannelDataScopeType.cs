using BelveTor.Languages;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// The values match the scope numbers the sensor uses and travel between the two, so keep them
    /// as they are.
    /// </summary>
    public enum ChannelDataScopeType : int
    {
        // DONT CHANGE THESE SINCE THEY ARE IN LINE WITH SENSOR ENUMS
        CHANNEL_DATA_SCOPE_GLOBALS = 20, //DataValueScope_NextGen_Global = 20 
        CHANNEL_DATA_SCOPE_DEVICE_SETTINGS = 30,    //DataValueScope_NextGen_Sensor = 30
        CHANNEL_DATA_SCOPE_INSPECTION_LEVEL = 40,   //DataValueScope_NextGen_Group = 40
        CHANNEL_DATA_SCOPE_TOOL_LEVEL = 50          //DataValueScope_NextGen_Tool = 50
    };
}
