namespace UpgradeWizard.Objects
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected, initial value and final XOR 0xFFFFFFFF) of a byte range.
    /// </summary>
    public static class CRC
    {
        public static uint Calculate(byte[] data, int offset, uint length)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
