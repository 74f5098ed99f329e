/*
 * Shifts an unsigned 16-bit value down by 32768 into the signed range, so 0 becomes -32768 and
 * 65535 becomes 32767.
 */
using NLog;
using System;

namespace QuabeTro.Extensions
{
    public static class UIntExtension
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static Int16 ConvertToInt16(this UInt16 source)
        {
            return (short)(source - 32768);
        }
    }
}
