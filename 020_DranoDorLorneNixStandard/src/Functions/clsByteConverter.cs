using System;
using System.Collections.Generic;
using System.Text;

namespace DranoDor.LorneNix.Standard.Functions
{
    /// <summary>
    /// Byte conversions shared by the file and record classes. Multi-byte values are big-endian
    /// unless the caller passes ENDIAN.LITTLE; text is read as ISO-8859-1 and ends at the first
    /// zero byte.
    /// </summary>
    public class clsByteConverter
    {
        public enum ENDIAN
        {
            BIG,
            LITTLE
        }

        private static readonly Encoding LATIN1 = Encoding.GetEncoding("ISO-8859-1");

        /// <summary>
        /// Turns bytes between the given order and the host order that BitConverter uses.
        /// </summary>
        private static byte[] order(byte[] bytes, ENDIAN endian)
        {
            if ((endian == ENDIAN.LITTLE) != BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        private static byte[] read(byte[] value, int index, int length, ENDIAN endian)
        {
            byte[] bytes = new byte[length];
            Array.Copy(value, index, bytes, 0, length);
            return order(bytes, endian);
        }

        public ushort getUShort(byte[] value, int index, ENDIAN endian = ENDIAN.BIG)
        {
            return BitConverter.ToUInt16(read(value, index, 2, endian), 0);
        }

        public uint getUInt32(byte[] value, int index, ENDIAN endian = ENDIAN.BIG)
        {
            return BitConverter.ToUInt32(read(value, index, 4, endian), 0);
        }

        public float getFloat(byte[] value, int index, ENDIAN endian = ENDIAN.BIG)
        {
            return BitConverter.ToSingle(read(value, index, 4, endian), 0);
        }

        public string getString(byte[] value, int start, int length)
        {
            string text = LATIN1.GetString(value, start, length);
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        public byte[] getBytes(ushort value, ENDIAN endian = ENDIAN.BIG)
        {
            return order(BitConverter.GetBytes(value), endian);
        }

        public byte[] getBytes(uint value, ENDIAN endian = ENDIAN.BIG)
        {
            return order(BitConverter.GetBytes(value), endian);
        }

        public byte[] getBytes(float value, ENDIAN endian = ENDIAN.BIG)
        {
            return order(BitConverter.GetBytes(value), endian);
        }

        public byte[] getBytes(double value, ENDIAN endian = ENDIAN.BIG)
        {
            return order(BitConverter.GetBytes(value), endian);
        }

        public byte[] getBytesFromSingle(float value)
        {
            return getBytes(value);
        }

        /// <summary>
        /// ASCII text, then a zero byte if asked, then zero padding up to length. Longer text is
        /// not cut.
        /// </summary>
        public byte[] getBytesFromASCII(string text, bool nullTerminated, int length)
        {
            return terminate(Encoding.ASCII.GetBytes(text), nullTerminated, length);
        }

        public byte[] getBytesFromString(string text, string codePage, bool nullTerminated)
        {
            return terminate(Encoding.GetEncoding(codePage).GetBytes(text), nullTerminated, 0);
        }

        private static byte[] terminate(byte[] text, bool nullTerminated, int length)
        {
            List<byte> res = new List<byte>(text);
            if (nullTerminated)
                res.Add(0);
            while (res.Count < length)
                res.Add(0);
            return res.ToArray();
        }
    }
}
