using System;

namespace BelveTor.Networking
{
    /// <summary>
    /// An IPv4 address as four bytes in network order (the first byte is the first number of the
    /// dotted text). A new instance is 0.0.0.0, which stands for "not yet known".
    /// </summary>
    public class IPv4Address
    {
        #region Fields

        private readonly byte[] _AddressBytes = new byte[4];

        #endregion

        #region Construction

        public IPv4Address()
        {
        }

        public IPv4Address(byte first, byte second, byte third, byte fourth)
        {
            _AddressBytes[0] = first;
            _AddressBytes[1] = second;
            _AddressBytes[2] = third;
            _AddressBytes[3] = fourth;
        }

        #endregion

        #region Member Functions

        /// <summary>
        /// Parses dotted text such as "192.168.0.1"; throws FormatException for anything else.
        /// </summary>
        public static IPv4Address Parse(string text)
        {
            IPv4Address address;
            if (!TryParse(text, out address))
            {
                throw new FormatException("Not an IPv4 address: " + text);
            }
            return address;
        }

        public static bool TryParse(string text, out IPv4Address address)
        {
            address = null;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            string[] parts = text.Trim().Split('.');
            if (parts.Length != 4)
            {
                return false;
            }

            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                if (!byte.TryParse(parts[i], out bytes[i]))
                {
                    return false;
                }
            }

            address = new IPv4Address(bytes[0], bytes[1], bytes[2], bytes[3]);
            return true;
        }

        public override string ToString()
        {
            return Text;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Dotted text, for example "127.0.0.1".
        /// </summary>
        public string Text
        {
            get { return string.Format("{0}.{1}.{2}.{3}", _AddressBytes[0], _AddressBytes[1], _AddressBytes[2], _AddressBytes[3]); }
        }

        /// <summary>
        /// A copy of the four bytes in network order.
        /// </summary>
        public byte[] AddressBytes
        {
            get { return (byte[])_AddressBytes.Clone(); }
        }

        /// <summary>
        /// The address as one number with the first byte in the highest position, so that
        /// 192.168.0.1 is 0xC0A80001.
        /// </summary>
        public uint AddressInt
        {
            get
            {
                return ((uint)_AddressBytes[0] << 24) | ((uint)_AddressBytes[1] << 16) | ((uint)_AddressBytes[2] << 8) | _AddressBytes[3];
            }
        }

        #endregion
    }
}
