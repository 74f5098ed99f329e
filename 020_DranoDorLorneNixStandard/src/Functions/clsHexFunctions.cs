using System;
using System.Collections.Generic;

namespace DranoDor.LorneNix.Standard.Functions
{
    /// <summary>
    /// Hex text and Intel HEX records. getHex gives upper-case digits with no padding.
    /// </summary>
    public class clsHexFunctions
    {
        /// <summary>
        /// Intel HEX record types; 01 is the end-of-file record.
        /// </summary>
        public enum recordTypes
        {
            Data = 0,
            EndLinearAddress = 1,
            ExtendedLinearAddress = 4
        }

        public string getHex(ushort value)
        {
            return value.ToString("X");
        }

        public string getHex(uint value)
        {
            return value.ToString("X");
        }

        public string getHexLine(byte count, ushort address, recordTypes type, string dataHex)
        {
            return getHexLine(count, address, type, Convert.FromHexString(dataHex), 0);
        }

        /// <summary>
        /// ":" count, address, type, count data bytes from start, then the two's complement of
        /// the byte sum. data may be null when count is 0.
        /// </summary>
        public string getHexLine(byte count, ushort address, recordTypes type, byte[] data, int start)
        {
            List<byte> record = new List<byte>() { count, (byte)(address >> 8), (byte)address, (byte)type };
            for (int i = 0; i < count; i++)
                record.Add(data[start + i]);
            int sum = 0;
            foreach (byte b in record)
                sum += b;
            record.Add((byte)-sum);
            return ":" + Convert.ToHexString(record.ToArray());
        }
    }
}
