using System.Linq;

namespace BelveTor.Services
{
    /// <summary>
    /// Fixed port numbers shared by both ends of each channel; changing a value here breaks talking
    /// to any peer built with the old one.
    /// </summary>
    public class ServicePortAssignments
    {
        /// <summary>
        /// Looking for devices with this is the first one to try.
        /// </summary>
        public static readonly int SensorDiscoveryDefaultPortNum = 19995;

        /// <summary>
        /// Looking for devices with these listning ports, in this order.
        /// By default, bind to any port. :(
        /// </summary>
        public static readonly int[] SensorDiscoverySendPortTryList = new int[] { SensorDiscoveryDefaultPortNum, 38535, 38536, 38537, 38538, 38539, 0 };

        /// <summary>
        /// For command channel to the admin (always the device, even if proxied)
        /// </summary>
        public static readonly int AdminCommandChannel = 38510;

        /// <summary>
        /// For command channel to GUI (always the PC, since it only listens)
        /// </summary>
        public static readonly int GUICommandChannel = 38511;

        /// <summary>
        /// For installation or uninstallation of sensor permissions etc. (etcp)
        /// </summary>
        public static readonly int MaintenanceChannel = 38512;

        /// <summary>
        /// For sensor to log, running/starting stoping etc. (rss)
        /// </summary>
        public static readonly int SystemLogChannel = 38513;

        /// <summary>
        /// for changes in sensor alerts, work in progress and stats (dss)
        /// </summary>
        public static readonly int LiveDeviceStatusChannel = 38514;

        /// <summary>
        /// for inspection results, when they happen, alert, persistant GUI alert etc. (irs)
        /// </summary>
        public static readonly int InspectionLogChannel = 38515;

        /// <summary>
        /// Data XML sent from sensors to allow synchronisation of changes.
        /// </summary>
        public static readonly int ChangeSetSynchChannel = 38516;

        /// <summary>
        /// For background inspection.
        /// </summary>
        public static readonly int BackgroundInspectionChannel = 38517;

        /// <summary>
        /// For live inspection.
        /// </summary>
        public static readonly int LiveInspectionChannel = 38518;

        /// <summary>
        /// Which port is opened to diasble discovery redirect to here
        /// </summary>
        public static readonly int DiscoveryRedirectChannel = 38524;

        /// <summary>
        /// This is the scope that reports software startup, method entry and exit
        /// </summary>
        public static readonly int SoftwareScopeChannel = 38525;

        /// <summary>
        /// This is the channel for client to diagnose sensor issues
        /// </summary>
        public static readonly int IEDiagnosticsChannel = 38526;

        /// <summary>
        /// This is the channel for data access/change monitoring, for watching memory changes and memory response to installs.
        /// </summary>
        public static readonly int MemoryMonitorChannel = 38527;
        
    }
}
