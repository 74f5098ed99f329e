using System;
using System.IO;
using System.Linq;
using System.Text;
using DranoDor.LorneNix.Standard.SrData;
using Xunit;

namespace QuabeTro.Tests.LorneNix
{
    public class SrDataSetTests
    {
        [Fact]
        public void DataSetIsWrittenAsIntelHex()
        {
            MemoryStream st = new MemoryStream();
            string crc16 = "", crc32 = "", typeId = "";

            new clsSrDataSet().Create(st, ref crc16, ref crc32, ref typeId, "123456", 3, 7, 0x0100);

            string[] lines = Encoding.ASCII.GetString(st.ToArray()).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            // This is an Intel HEX extended linear address record: the upper address bits are
            // 0x0801, and F1 is its checksum.
            Assert.Equal(":020000040801F1", lines[0]);
            Assert.Equal(":00000001FF", lines[^1]);
            // The bytes of every record, checksum included, sum to 0 mod 256.
            Assert.All(lines, l => Assert.Equal(0, Convert.FromHexString(l.Substring(1)).Sum(b => b) % 256));
            // Characters 9 to 40 are the 16 data bytes of each data record.
            byte[] data = lines.Skip(1).SkipLast(1).SelectMany(l => Convert.FromHexString(l.Substring(9, 32))).ToArray();
            // 2048 bytes is 128 records of 16 bytes each.
            Assert.Equal(2048, data.Length);
            Assert.Equal("0004AAAA", typeId);
            // The CRC-16 is stored little-endian at offset 48; the CRC-32 fills the last four
            // bytes, 2044-2047.
            Assert.Equal(crc16, BitConverter.ToUInt16(data, 48).ToString("X4"));
            Assert.Equal(crc32, BitConverter.ToUInt32(data, 2044).ToString("X8"));
            Assert.Equal("SR dataset " + crc16 + "\0", Encoding.ASCII.GetString(data, 1955, 16));
        }

        [Fact]
        public void CurrentLimitAboveMeasuringRangeThrows()
        {
            // With NominalCurrent 10, the current limit exceeds the measuring range and Create
            // must throw.
            clsSrDataSet sr = new clsSrDataSet { NominalCurrent = 10 };
            string crc16 = "", crc32 = "", typeId = "";
            Assert.Throws<InvalidDataException>(() => sr.Create(new MemoryStream(), ref crc16, ref crc32, ref typeId, "1", 0, 0, 1));
        }
    }
}
