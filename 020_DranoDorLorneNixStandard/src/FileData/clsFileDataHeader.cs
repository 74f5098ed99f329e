/*
 * Reads and writes the fixed 24-byte header that comes before each file body. The header holds
 * type and version bytes, a 16-bit attribute word, the data type and version, a product code, a
 * 10-byte ASCII identifier, ListSize, Offset and a CRC-16 over the first 22 bytes.
 * setDataFromBytes checks that CRC and returns Offset, which the body classes use as the start of
 * their payload. getHeaderWithCRC builds the same layout for writing. RecordAttributes exposes bit
 * 0 and the high byte of the private attribute word, and that word is copied raw on read and
 * write.
 */
namespace DranoDor.LorneNix.Standard.FileData
{
    public class clsFileDataHeader : Functions.clsByteConverter
    {
        public byte HeaderType { get; set; } = 0x00;
        public byte HeaderVersion { get; set; } = 0x00;
        public byte DataType { get; set; } = 0x00;
        public byte DataVersion { get; set; } = 0x00;
        public ushort ProductCodeDevice { get; set; } = 0x0000;

        public ushort ListSize { get; set; } = 0x0000;
        public ushort Offset { get; set; } = 0x0000;
        public ushort CRC { get; set; } = 0x0000;

        private string _VersionIdentification = "";
        public string VersionIdentification
        {
            get => _VersionIdentification;
            // Null characters are removed, so an identifier read from the 10-byte field as "AB"
            // followed by eight zero bytes becomes "AB".
            set => _VersionIdentification = value.Replace("\0", "");
        }

        public byte[] getVersionIdentificationByte()
        {
            // Always 10 bytes; a shorter identifier is padded with zeros. An identifier longer
            // than 10 ASCII bytes is cut to its first 10 bytes.
            byte[] _bytes = new byte[10];
            System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
            System.Array.Copy(ascii.GetBytes(VersionIdentification), _bytes, System.Math.Min(ascii.GetBytes(VersionIdentification).Length, _bytes.Length));
            return _bytes;
        }

        public void setVersionIdentificationByte(byte[] value, int index, int count)
        {

            System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
            VersionIdentification = ascii.GetString(value, index, count);
        }

        /// <summary>
        /// A new object is built on each get, so changing a field of the returned object does not
        /// change the header; assign the whole object back instead. Example: attribute word 0x0A01
        /// gives RecordType 0x0A and WriteProtection 1.
        /// </summary>
        public SharedData.clsRecordAttributes RecordAttributes
        {
            get
            {
                SharedData.clsRecordAttributes _att = new SharedData.clsRecordAttributes
                {
                    WriteProtection = (byte)(_RecordAttributes & 0x0001),
                    RecordType = (byte)((_RecordAttributes & 0xFF00) / 0x0100)
                };
                return _att;
            }
            set
            {
                // Only bit 0 and the high byte are replaced, and bits 1 to 7 of the stored word
                // are kept. RecordType 0x0A with WriteProtection 0 on a zero word gives 0x0A00.
                ushort _tmp = _RecordAttributes;
                _tmp &= unchecked((ushort)~(0x0001));
                _tmp |= value.WriteProtection;
                _tmp &= unchecked((ushort)~(0xFF00));
                _tmp |= (ushort)(value.RecordType * 0x0100);
                _RecordAttributes = _tmp;
            }
        }
        private ushort _RecordAttributes = 0x0000;

        public int setDataFromBytes(byte[] value)
        {
            HeaderType = value[0x0000];
            HeaderVersion = value[0x0001];

            _RecordAttributes = getUShort(value, 0x0002);

            DataType = value[0x0004];
            DataVersion = value[0x0005];
            ProductCodeDevice = getUShort(value, 0x0006);

            // Bytes 8 to 17 hold the identifier, so ListSize starts at 0x12 and Offset at 0x14.
            setVersionIdentificationByte(value, 0x0008, 10);

            ListSize = getUShort(value, 0x0012);
            Offset = getUShort(value, 0x0014);

          
            // The CRC sits at bytes 22-23 in little-endian order and covers bytes 0 to 21.
            CRC = getUShort(value, 22, Functions.clsByteConverter.ENDIAN.LITTLE);

            // All fields above are already assigned when this check throws, so a header with a bad
            // CRC still leaves its values in the object.
            if (Functions.CRC16.Calc(value, 0, 22, 0xFFFF) != CRC)
            {
                throw new System.Exception("Fehler bei Öffnen der Datei\r\n\r\nFalsche Header CRC");
            }
            else
            {
                return Offset;
            }
        }

        public byte[] getHeaderWithCRC(ref string CRC)
        {
            System.Collections.Generic.List<byte> _diagData = new System.Collections.Generic.List<byte>();

            //Header ab hier (ohne CRC)
            _diagData.Add(HeaderType);
            _diagData.Add(HeaderVersion);

            _diagData.AddRange(getBytes(_RecordAttributes));

            _diagData.Add(DataType);
            _diagData.Add(DataVersion);
            _diagData.AddRange(getBytes(ProductCodeDevice));

            _diagData.AddRange(getVersionIdentificationByte());

            _diagData.AddRange(getBytes(ListSize));
            _diagData.AddRange(getBytes(Offset));

            // CRC-16 with start value 0xFFFF over the 22 header bytes, the same calculation
            // setDataFromBytes checks against; the hex text goes back to the caller through the
            // ref parameter.
            ushort tmpCRC = Functions.CRC16.Calc(_diagData.ToArray(), 0, _diagData.Count, 0xFFFF);

            Functions.clsHexFunctions hex = new Functions.clsHexFunctions();
            CRC = hex.getHex(tmpCRC);

            // Appending the two CRC bytes brings the header to 24 bytes, which is the length the
            // reader expects.
            _diagData.AddRange(System.BitConverter.GetBytes(tmpCRC));

            return _diagData.ToArray();
            //Header ENDE

        }



    }
}
