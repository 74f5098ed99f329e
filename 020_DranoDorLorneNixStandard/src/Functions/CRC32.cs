namespace DranoDor.LorneNix.Standard.Functions
{
    /// <summary>
    /// Reflected CRC-32 over the first length bytes, with start value and final XOR 0xFFFFFFFF
    /// (0xEDB88320 gives the common CRC-32).
    /// </summary>
    public static class CRC32
    {
        public static uint Calc_UInt32(byte[] data, uint length, uint polynomial)
        {
            uint crc = 0xFFFFFFFF;
            for (uint i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ polynomial : crc >> 1;
            }
            return ~crc;
        }
    }
}
