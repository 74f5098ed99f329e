/*
 * Converts text to a ushort and a ushort to two bytes, high byte first.
 */
using System;
public static class ZATypeConverter
{
    // ushort z stringa
    public static ushort StringToShort(string text)
    {
        ushort returnValue;
        // Text that is empty, negative, non-numeric or above 65535 yields 0.
        if (!UInt16.TryParse(text, out returnValue))
        {
            int zero = 0;
            returnValue = (ushort)zero;
            return (ushort)zero;
        }

        return returnValue;
    }

    public static byte[] getBytes(ushort value)
    {
        // For example, 0x1234 yields {0x12, 0x34}.
        return new byte[] { (byte)(value >> 8), (byte)(value & 0xFF)
        };
    }
}
