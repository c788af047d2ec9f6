using System;
using System.Configuration;
using System.Linq;
using System.Net;

namespace BelveTor.Services
{
    /// <summary>
    /// Where sensor discovery sends and through which interfaces, read from the start program's
    /// appSettings. Without a setting the code's own values hold: the limited broadcast address
    /// and every operational interface.
    /// </summary>
    public static class SensorDiscoverySettings
    {
        /// <summary>appSettings key of the address discovery packets are sent to.</summary>
        public static readonly string BROADCAST_ADDRESS_KEY = "SensorDiscovery.BroadcastAddress";
        /// <summary>appSettings key of the interface addresses discovery sends through, comma separated.</summary>
        public static readonly string INTERFACE_ADDRESSES_KEY = "SensorDiscovery.InterfaceAddresses";

        /// <summary>
        /// The address discovery packets are sent to; IPAddress.Broadcast when unset.
        /// </summary>
        public static IPAddress BroadcastAddress
        {
            get
            {
                string text = ConfigurationManager.AppSettings[BROADCAST_ADDRESS_KEY];
                return String.IsNullOrWhiteSpace(text) ? IPAddress.Broadcast : IPAddress.Parse(text.Trim());
            }
        }

        /// <summary>
        /// The local IPv4 addresses whose interfaces discovery may use; empty when unset, which
        /// selects every operational interface.
        /// </summary>
        public static string[] InterfaceAddresses
        {
            get
            {
                string text = ConfigurationManager.AppSettings[INTERFACE_ADDRESSES_KEY];
                if (String.IsNullOrWhiteSpace(text))
                    return new string[0];
                return text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
            }
        }
    }
}
