namespace DranoDor.ModbusBase
{
    //Longitudinal Redundancy Checking
    static class LRC
    {
        public static byte calcLRC(byte[] buffer, int offset, int lenght)
        {
            byte tmp = 0;

            for (int i = 0; i < lenght; i++)
            {
                tmp += buffer[i + offset];
            }
            return (byte)-tmp;
        }
    }
}
