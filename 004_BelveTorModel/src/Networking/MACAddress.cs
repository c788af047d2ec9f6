using System;
using System.Globalization;

namespace BelveTor.Networking
{
    /// <summary>
    /// A six-byte Ethernet hardware address. A new instance is the empty address 00:00:00:00:00:00.
    /// </summary>
    public class MACAddress
    {
        #region Fields

        private readonly byte[] _AddressBytes = new byte[6];

        #endregion

        #region Construction

        public MACAddress()
        {
        }

        private MACAddress(byte[] addressBytes)
        {
            Array.Copy(addressBytes, _AddressBytes, _AddressBytes.Length);
        }

        #endregion

        #region Member Functions

        /// <summary>
        /// Reads six hexadecimal bytes separated by ':' or '-'. Null or empty text gives the empty
        /// address; other text that is not a MAC address throws FormatException.
        /// </summary>
        public static MACAddress FromString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new MACAddress();
            }

            string[] parts = text.Trim().Split(':', '-');
            if (parts.Length != 6)
            {
                throw new FormatException("Not a MAC address: " + text);
            }

            byte[] bytes = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                if (!byte.TryParse(parts[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    throw new FormatException("Not a MAC address: " + text);
                }
            }
            return new MACAddress(bytes);
        }

        /// <summary>
        /// True when both addresses hold the same six bytes; false for null.
        /// </summary>
        public bool DoesMatch(MACAddress otherAddress)
        {
            if (otherAddress == null)
            {
                return false;
            }

            for (int i = 0; i < _AddressBytes.Length; i++)
            {
                if (_AddressBytes[i] != otherAddress._AddressBytes[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            return Text;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Upper-case hexadecimal bytes joined by ':', for example "00:11:22:AA:BB:CC".
        /// </summary>
        public string Text
        {
            get { return BitConverter.ToString(_AddressBytes).Replace('-', ':'); }
        }

        #endregion
    }
}
