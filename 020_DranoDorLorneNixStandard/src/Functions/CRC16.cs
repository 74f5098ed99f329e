namespace DranoDor.LorneNix.Standard.Functions
{
    /// <summary>
    /// Modbus CRC-16 (reflected polynomial 0xA001, no final XOR), the checksum of
    /// DranoDor.ModbusBase.CRC16 with the start value passed in. A block followed by its own CRC,
    /// stored little-endian, gives 0.
    /// </summary>
    public static class CRC16
    {
        public static ushort Calc(byte[] data, int offset, int length, ushort init)
        {
            ushort crc = init;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
