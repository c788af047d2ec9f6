/*
 * Computes a 16-bit checksum bit by bit with polynomial 0x8005, starting from 0 and feeding each
 * byte most significant bit first.
 */
namespace BelveTor.Model.UserProfiles
{
    internal class CRC
    {
        private ushort m_crc;

        private uint m_byteCount;

        public CRC()
        {
            Initialize();
        }

        private void Initialize()
        {
            m_crc = 0;
            m_byteCount = 0;
        }

        private void Update(byte value)
        {
            // Each bit is shifted into bit 0, and the polynomial is XORed in when the bit shifted
            // out of bit 15 was set; from state 0 the first byte passes through unchanged (0x80
            // gives 0x0080), and the polynomial first acts during the third byte.
            for (byte mask = 0x80; mask != 0; mask >>= 1)
            {
                ushort tmp = 0;
                if ((m_crc & 0x8000) != 0)
                {
                    tmp = 0x8005;
                }

                m_crc <<= 1;
                if ((value & mask) != 0)
                {
                    m_crc |= 1;
                }

                m_crc ^= tmp;
            }

            m_byteCount += 1;
        }

        #region Interface

        /// <summary>
        /// lengthInBytes must not exceed pBuffer.Length, or indexing throws
        /// IndexOutOfRangeException; a length of 0 leaves the value unchanged.
        /// </summary>
        public void Update(byte[] pBuffer, uint lengthInBytes)
        {
            for (int i = 0; i < lengthInBytes; i++)
            {
                Update(pBuffer[i]);
            }
        }

        public ushort GetValue()
        {
            return m_crc;
        }

        #endregion Interface
    }
}
