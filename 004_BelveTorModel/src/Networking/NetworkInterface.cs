using System.ComponentModel;
using System.Net.NetworkInformation;

namespace BelveTor.Networking
{
    /// <summary>
    /// A local network adapter that sensor discovery sends through: its IPv4 address and whether
    /// it is up.
    /// </summary>
    public class NetworkInterface : INotifyPropertyChanged
    {
        #region Fields

        private readonly IPv4Address _IPAddress;
        private readonly OperationalStatus _OperationalStatus;

        #endregion

        #region Construction

        public NetworkInterface(IPv4Address ipAddress, OperationalStatus operationalStatus)
        {
            _IPAddress = ipAddress;
            _OperationalStatus = operationalStatus;
        }

        #endregion

        #region Member Functions

        /// <summary>
        /// True when ipAddress lies in this interface's subnet under subnetMask, that is when both
        /// addresses agree in every bit the mask sets. False while this interface has no address.
        /// </summary>
        public bool IsSubnetMatch(IPv4Address ipAddress, IPv4Address subnetMask)
        {
            if (_IPAddress == null || ipAddress == null || subnetMask == null)
            {
                return false;
            }

            uint mask = subnetMask.AddressInt;
            return (_IPAddress.AddressInt & mask) == (ipAddress.AddressInt & mask);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Lists that re-filter on property changes need INotifyPropertyChanged. The values here
        /// are fixed at construction, so no change is ever raised.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public IPv4Address IPAddress
        {
            get { return _IPAddress; }
        }

        public OperationalStatus OperationalStatus
        {
            get { return _OperationalStatus; }
        }

        #endregion
    }
}
