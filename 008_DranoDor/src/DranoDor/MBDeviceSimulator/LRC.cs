/*
 * Computes a longitudinal redundancy check: the range's bytes are summed modulo 256 and negated,
 * so a sum of 0x05 yields 0xFB.
 */
namespace DranoDor.MBDeviceSimulator
{
    using System.IO.Ports;





    using System.Net.Sockets;
    using ModBusBase;
    using NLog;
    static class LRC
    {
        public static byte CalcLRC(byte[] buffer, int offset, int lenght)
        {
            byte sum = 0;

            for (int i = 0; i < lenght; ++i)
            {
                sum += buffer[i + offset];
            }
            return (byte)-sum;
        }
    }
}
