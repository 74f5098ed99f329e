/*
 * Computes the Modbus ASCII longitudinal redundancy check.
 */
namespace ElbeVex.ModbusConnection
{
    #region LRC for ASCII

    internal static class LRC
    {
        public static byte CalcLRC(byte[] buffer, int offset, int lenght)
        {
            byte uLRC = 0;

            for (int i = 0; i < lenght; i++)
            {
                uLRC += buffer[i + offset];
            }
            // The sum wraps modulo 256, and negating it gives the two's complement: a sum of 0x05
            // yields 0xFB.
            return (byte)(-uLRC);
        }
    }

    #endregion LRC for ASCII
}
