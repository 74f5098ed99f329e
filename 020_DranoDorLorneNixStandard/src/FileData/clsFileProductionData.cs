/*
 * Holds a production record (part number, serial number, data entry number, description and
 * production time) and converts it to and from a byte file. The file is the shared 24-byte header
 * followed by a fixed-width ASCII body and a CRC-16. Reading goes through
 * clsFileDataHeader.setDataFromBytes and then picks the body layout from Header.DataVersion:
 * version 0 uses fields of 11, 21, 9, 21 and 20 bytes, and version 1 uses fields of 21, 21, 21, 31
 * and 20. Writing checks string lengths, builds the body for the same version, appends its CRC and
 * places it after the header at Header.Offset. Header must be set before the body methods are
 * called, because the parameterless constructor leaves it null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DranoDor.LorneNix.Standard.Functions;
using DranoDor.LorneNix.Standard.SharedData;

namespace DranoDor.LorneNix.Standard.FileData
{
    public class clsFileProductionData : Functions.clsByteConverter
    {
        public clsFileProductionData()
        {
        }

        /// <summary>
        /// Sets up a header for a new record: header type 0x01, record type 0x0A, data type 0x05,
        /// ListSize 5, and Offset 0x18. That offset equals the 24-byte header length, so the body
        /// follows the header with no padding.
        /// </summary>
        public clsFileProductionData(string identifier, ushort productCode, byte headerVersion, byte dataVersion)
        {
            Header = new clsFileDataHeader();
            Header.HeaderType = 0x01;
            Header.HeaderVersion = headerVersion;
            Header.DataVersion = dataVersion;

            clsRecordAttributes _recordAttributes = new clsRecordAttributes();
            _recordAttributes.RecordType = 0x0A;
            _recordAttributes.WriteProtection = 0x00;
            Header.RecordAttributes = _recordAttributes;

            Header.DataType = 0x05;

            Header.ProductCodeDevice = productCode;
            Header.VersionIdentification = identifier;
            Header.ListSize = 0x0005;
            Header.Offset = 0x0018;

        }

        public clsFileProductionData(clsFileDataHeader header)
        {
            Header = header;
        }

        public clsFileDataHeader Header { get; set; }
        public string PartNumber { get; set; }
        public string SerialNumber { get; set; }
        public string DataEntryNumber { get; set; }
        public string Description { get; set; }
        public DateTime ProductionTime { get; set; }



        /// <summary>
        /// A header CRC error throws before the body is read; otherwise the body is read from the
        /// offset stored in the header.
        /// </summary>
        public void setDataFromBytes(byte[] value)
        {
            Header = new clsFileDataHeader();
            Header.setDataFromBytes(value);

            setDataFromBytes(value, Header);

        }

        public void setDataFromBytes(byte[] value, clsFileDataHeader header)
        {
            this.Header = header;
            setDataFromBytes(value, header.Offset);
        }

        /// <summary>
        /// Any DataVersion other than 0 or 1 falls to the default branch and leaves all body
        /// properties unchanged without an error.
        /// </summary>
        public void setDataFromBytes(byte[] value, int startIndex)
        {
            switch (Header.DataVersion)
            {
                case 0x00:
                    setDataFromBytesDataVersion0(value, startIndex);
                    break;
                case 0x01:
                    setDataFromBytesDataVersion1(value, startIndex);
                    break;
                default:
                    break;
            }
        }

        private void setDataFromBytesDataVersion0(byte[] value, int startIndex)
        {
            // With Offset 24 the 82 checked bytes are 24 to 105, and the stored CRC is read
            // little-endian from bytes 106-107. A mismatch throws before any property is changed.
            int size = 11 + 21 + 9 + 21 + 20; //CRC needs from "size" only 82 - and not 84
            ushort _crc = CRC16.Calc(value, startIndex, size, 0xFFFF);
            ushort _msg_crc = getUShort(value, startIndex + size, ENDIAN.LITTLE);

            if (_crc != _msg_crc)
            {
                throw new System.Exception("Error opening the file" + System.Environment.NewLine + System.Environment.NewLine + "Incorrect data CRC");
            }

            // Fields follow each other with no gaps; with Offset 24 they start at bytes 24, 35,
            // 56, 65 and 86.
            size = 11;
            PartNumber = getString(value, startIndex, size);
            startIndex = startIndex + size;

            size = 21;
            SerialNumber = getString(value, startIndex, size);
            startIndex = startIndex + size;

            size = 9;
            DataEntryNumber = getString(value, startIndex, size);
            startIndex = startIndex + size;

            size = 21;
            Description = getString(value, startIndex, size);
            startIndex = startIndex + size;

            size = 20;
            string _productionTime = getString(value, startIndex, size);
            // ParseExact throws a FormatException unless the text matches "yyyy-MM-dd HH:mm:ss"
            // exactly, and in that case the string properties above are already set.
            ProductionTime = DateTime.ParseExact(_productionTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            startIndex = startIndex + size;
        }

        private void setDataFromBytesDataVersion1(byte[] value, int startIndex)
        {
            // Same scheme as version 0 with wider fields; with Offset 24 the checked bytes are 24
            // to 137 and the CRC sits at bytes 138-139.
            int size = 21 + 21 + 21 + 31 + 20; //CRC needs from "size" only 114 - and not 116
            ushort _crc = CRC16.Calc(value, startIndex, size, 0xFFFF);
            ushort _msg_crc = getUShort(value, startIndex + size, ENDIAN.LITTLE);

            if (_crc != _msg_crc)
            {
                throw new System.Exception("Error opening the file" + System.Environment.NewLine + System.Environment.NewLine + "Incorrect data CRC");
            }

            // With Offset 24 the fields start at bytes 24, 45, 66, 87 and 118.
            size = 21;
            PartNumber = getString(value, startIndex, size);
            startIndex = startIndex + size;

            size = 21;
            SerialNumber = getString(value, startIndex, size);
            startIndex = startIndex + size;

            size = 21;
            DataEntryNumber = getString(value, startIndex, size);
            startIndex = startIndex + size;

            size = 31;
            Description = getString(value, startIndex, size);
            startIndex = startIndex + size;

            size = 20;
            string _productionTime = getString(value, startIndex, size);
            ProductionTime = DateTime.ParseExact(_productionTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            startIndex = startIndex + size;
        }


        /// <summary>
        /// Builds the body for the header's DataVersion and appends a CRC-16 with start value
        /// 0xFFFF, returning its hex text through the ref parameter. For any other version the body
        /// is empty and only the two CRC bytes are returned.
        /// </summary>
        public byte[] getDataWithCRC(ref string CRC)
        {
            List<byte> _data = new List<byte>();

            switch (Header.DataVersion)
            {
                case 0x00:
                    _data.AddRange(getDataWithCRCVersion0());
                    break;
                case 0x01:
                    _data.AddRange(getDataWithCRCVersion1());
                    break;
                
            }



            ushort _tmp_CRC = Functions.CRC16.Calc(_data.ToArray(), 0, _data.Count, 0xFFFF);

            Functions.clsHexFunctions hex = new Functions.clsHexFunctions();
            CRC = hex.getHex(_tmp_CRC);

            _data.AddRange(System.BitConverter.GetBytes(_tmp_CRC));



            return _data.ToArray();

        }

        /// <summary>
        /// Returns all data (CRC) for this message (without header) - V.0.0
        /// </summary>
        /// <returns></returns>
        private byte[] getDataWithCRCVersion0()
        {
            List<byte> _data = new List<byte>();

            // Limits are character counts, and each is one less than the width of its field below
            // (10 characters for an 11-byte field). A null string throws a NullReferenceException
            // at these checks.
            if (PartNumber.Length > 10)
            {
                throw new System.Exception(string.Format("Part number is too long [max. 10] - [current {0}]", PartNumber.Length));
            }

            if (SerialNumber.Length > 20)
            {
                throw new System.Exception(string.Format("Serial number is too long [max. 20] - [current {0}]", SerialNumber.Length));
            }

            if (DataEntryNumber.Length > 8)
            {
                throw new System.Exception(string.Format("DataEntryNumber is too long [max. 8] - [current {0}]", DataEntryNumber.Length));
            }

            if (Description.Length > 20)
            {
                throw new System.Exception(string.Format("Description is too long [max. 20] - [current {0}]", Description.Length));
            }

            _data.AddRange(getBytesFromASCII(PartNumber, true, 11));
            _data.AddRange(getBytesFromASCII(SerialNumber, true, 21));
            _data.AddRange(getBytesFromASCII(DataEntryNumber, true, 9));
            _data.AddRange(getBytesFromASCII(Description, true, 21));
            // The formatted time is 19 characters long and goes into a 20-byte field, the same
            // width the reader parses.
            _data.AddRange(getBytesFromASCII(ProductionTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), true, 20));



            return _data.ToArray();
        }

        /// <summary>
        /// Returns all data (CRC) for this message (without header) - V.0.1
        /// </summary>
        /// <returns></returns>
        private byte[] getDataWithCRCVersion1()
        {
            List<byte> _data = new List<byte>();

            // Version 1 limits are 20, 20, 20 and 30 characters, each again one less than its
            // field width.
            if (PartNumber.Length > 20)
            {
                throw new System.Exception(string.Format("Part number is too long [max. 20] - [current {0}]", PartNumber.Length));
            }

            if (SerialNumber.Length > 20)
            {
                throw new System.Exception(string.Format("Serial number is too long [max. 20] - [current {0}]", SerialNumber.Length));
            }

            if (DataEntryNumber.Length > 20)
            {
                throw new System.Exception(string.Format("DataEntryNumber is too long [max. 20] - [current {0}]", DataEntryNumber.Length));
            }

            if (Description.Length > 30)
            {
                throw new System.Exception(string.Format("Description is too long [max. 30] - [current {0}]", Description.Length));
            }
            
            _data.AddRange(getBytesFromASCII(PartNumber, true, 21));
            _data.AddRange(getBytesFromASCII(SerialNumber, true, 21));
            _data.AddRange(getBytesFromASCII(DataEntryNumber, true, 21));
            _data.AddRange(getBytesFromASCII(Description, true, 31));
            _data.AddRange(getBytesFromASCII(ProductionTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), true, 20));

            return _data.ToArray();
        }


        /// <summary>
        /// Header bytes come first, zero bytes fill up to Header.Offset, and the body with its CRC
        /// follows. With Offset 0x20 eight zero bytes are inserted; with Offset 0x18, or any offset
        /// below 24, none are added. Both CRCs are returned as hex text through the ref parameters.
        /// </summary>
        public byte[] getDataWithHeaderAndCRC(ref string CrcHeader, ref string CrcData)
        {
            System.Collections.Generic.List<byte> _data = new System.Collections.Generic.List<byte>();

            _data.AddRange(Header.getHeaderWithCRC(ref CrcHeader));

            while (_data.Count < Header.Offset)
            {
                _data.Add(0x00);
            }

            _data.AddRange(getDataWithCRC(ref CrcData));

            return _data.ToArray();
        }
        /// <summary>
        /// Returns the same bytes as getDataWithHeaderAndCRC and discards the two CRC strings.
        /// </summary>
        public byte[] getDataWithHeader()
        {
            string xxx = "";
            string yyy = "";

            return getDataWithHeaderAndCRC(ref xxx, ref yyy);
        }
    }
}
