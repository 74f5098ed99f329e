using DranoDor.LorneNix.Standard.Functions;

namespace QuabeTro.Tests.LorneNix
{
    /// <summary>Writes the CRC16 of block[offset .. offset+length-2) little-endian into its last two bytes.</summary>
    static class Block
    {
        public static void Seal(byte[] block, int offset, int length)
        {
            ushort crc = CRC16.Calc(block, offset, length - 2, 0xFFFF);
            block[offset + length - 2] = (byte)crc;
            block[offset + length - 1] = (byte)(crc >> 8);
        }
    }
}
