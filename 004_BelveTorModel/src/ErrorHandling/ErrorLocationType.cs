/*
 * Names the place where an error was raised, grouped as ports, the sensor pinger, services, view
 * models and other feature areas.
 */
using BelveTor.Languages;

namespace BelveTor.Model.ErrorHandling
{
    public enum ErrorLocationType : int
    {
        /// <summary>
        /// No value is given explicitly, so PORT_COMMAND_CHANNEL is 0 and each later name is one
        /// higher; inserting a name shifts every value after it.
        /// </summary>
        PORT_COMMAND_CHANNEL,
        PORT_LIVE_DEVICE_STATUS,
        PORT_CHANGE_SET_SYNCH,
        PORT_INSPECTION_LOG_CAPTURE,
        PORT_LIVE_INSPECTION_CAPTURE,
        PORT_BACKGROUND_INSPECTION_CAPTURE,
        PORT_MAINTENANCE_CHANNEL,
        PORT_SYSTEM_LOG_CAPTURE,
        
        SENSOR_PINGER,
        
        SERVICE_DEVICE_DICTIONARY,
        SERVICE_EMULATOR_NEIGHBORHOOD,
        SERVICE_INSPECTION_CAPTURE,
        SERVICE_LAYOUT_MANAGER,
        SERVICE_NETWORK_NEIGHBORHOOD,
        SERVICE_REQUEST_HANDLER,
        SERVICE_SENSOR_NEIGHBORHOOD,
        SERVICE_SENSOR_SESSION,
        SERVICE_MAINENANCE_SERVICE,

        VIEW_MODEL_SENSOR_SCREEN,
        VIEW_MODEL_MAIN_WINDOW,
        VIEW_MODEL_INSPECTION_LOGS,

        FILE_IO,
        FIRMWARE_UPDATE,
        INDUSTRIAL_PROTOCOL_MAP,
        DATA_EXPORT_MAP,
        CALIBRATION_SETTING,
        USER_PROFILE,
        LOCATION_APPLICATIONSERVICE
    };
}
