namespace DranoDor.ModbusBase
{
    public static class CRC16
    {
        const ushort POLY = 0xa001;

        // CRC lookup table.
        static ushort[] crc_tab16;

        // Build CRC table
        static void initCRC16Tab()
        {
            if (crc_tab16 == null) // initialize CRC table if called for the first time
            {
                crc_tab16 = new ushort[256];
                ushort tmp, short_c;
                for (int i = 0; i < 0x100; i++)
                {
                    tmp = 0;
                    short_c = (ushort)i;

                    for (int j = 0; j < 0x8; j++)
                    {

                        if (((tmp ^ short_c) & 0x0001) == 1)
                            tmp = (ushort)((tmp >> 1) ^ POLY);
                        else
                            tmp >>= 1;
                        short_c >>= 1;
                    }

                    crc_tab16[i] = tmp;
                }
            }
        }

        private static ushort updateCRC16(ushort crc, byte bt)
        {
            ushort tmp;
            ushort short_c = (ushort)(0x00ff & bt);

            initCRC16Tab();

            tmp = (ushort)(crc ^ short_c);
            crc = (ushort)((crc >> 8) ^ crc_tab16[(tmp & 0xff)]);

            return crc;
        }

        public static ushort calcCRC16(byte[] buffer, int offset, int length)
        {
            ushort crcReg = 0xFFFF;

            for (int i = 0; i < length; i++)
            {
                crcReg = updateCRC16(crcReg, buffer[offset + i]);
            }

            return crcReg;
        }
    }
}
