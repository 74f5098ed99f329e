/*
 * Parses and holds the start of a protocol record, which clsProtocolData reads before it chooses a
 * payload layout. getDataFromBytes tells two formats apart by the first two bytes. The value
 * 0xAAAA marks the old format, which is read without any check. Any other value means the newer
 * 16-byte block, which must pass a CRC-16 or the call throws. The constructors chain, each setting
 * one more field on top of the previous one.
 */
using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;
using DranoDor.LorneNix.Standard.SharedData;

namespace DranoDor.LorneNix.Standard.Protocol
{
    public class clsProtocolHeader
    {
        public clsProtocolHeader()
        {
            this.RecordAttribute = new clsRecordAttributes();
        }
        public clsProtocolHeader(UInt16 preamble) : this()
        {
            this.Preamble = preamble;
        }
        public clsProtocolHeader(UInt16 preamble, UInt16 headerVersion) : this(preamble)
        {
            this.HeaderVersion = headerVersion;
        }
        public clsProtocolHeader(UInt16 preamble, UInt16 headerVersion, UInt16 productCode) : this(preamble, headerVersion)
        {
            this.ProductCode = productCode;
        }
        /// <summary>
        /// productVersion is given in hundredths: 1234 becomes "12.34". The "." in the format
        /// stands for the current culture's decimal separator, so some cultures show "12,34".
        /// </summary>
        public clsProtocolHeader(UInt16 preamble, UInt16 headerVersion, UInt16 productCode, UInt16 productVersion) : this(preamble, headerVersion, productCode)
        {
            this.ProductVersion = (productVersion / 100D).ToString("00.00");
        }
        public clsProtocolHeader(UInt16 preamble, UInt16 headerVersion, UInt16 productCode, UInt16 productVersion, Int32 entryMax) : this(preamble, headerVersion, productCode, productVersion)
        {
            this.EntryMax = entryMax;
        }
        public clsProtocolHeader(UInt16 preamble, UInt16 headerVersion, UInt16 productCode, UInt16 productVersion, Int32 entryMax, Int32 entryCount) : this(preamble, headerVersion, productCode, productVersion, entryMax)
        {
            this.EntryCount = entryCount;
        }
        public clsProtocolHeader(UInt16 preamble, UInt16 headerVersion, UInt16 productCode, UInt16 productVersion, Int32 entryMax, Int32 entryCount, Int32 indexEntry) : this(preamble, headerVersion, productCode, productVersion, entryMax, entryCount)
        {
            this.IndexEntry = indexEntry;
        }
        public clsProtocolHeader(UInt16 preamble, UInt16 headerVersion, UInt16 productCode, UInt16 productVersion, Int32 entryMax, Int32 entryCount, Int32 indexEntry, Int32 checksum) : this(preamble, headerVersion, productCode, productVersion, entryMax, entryCount, indexEntry)
        {
            this.Checksum = checksum;
        }

        public UInt16 Preamble { get; set; }
        public UInt16 HeaderType { get; set; }
        public UInt16 HeaderVersion { get; set; }
        public Int32 PayloadType { get; set; }
        public UInt16 ProductCode { get; set; }
        public String ProductVersion { get; set; }
        public Int32 EntryMax { get; set; }
        public Int32 EntryCount { get; set; }
        public Int32 IndexEntry { get; set; }
        public Int32 Checksum { get; set; }

        public clsRecordAttributes RecordAttribute { get; set; }
        public byte RecordVersion { get; set; }


        /// <summary>
        /// Fills the fields from value and returns 15 in both formats. hasErros and errorList are
        /// not used here; a bad CRC is reported only through the exception.
        /// </summary>
        public Int32 getDataFromBytes(byte[] value, ref bool hasErros, ref List<String> errorList)
        {
            this.Preamble = (UInt16)(getValue(value, 0, 2, 0));
            // Old format, read at fixed offsets: header version from bytes 2-3, product code from
            // 4-5, product version from 6-7 in hundredths, entry max from byte 8, entry count from
            // 12, index from 13 and checksum from byte 14 alone. Preamble is reset to 0, so it no
            // longer holds 0xAAAA.
            if (this.Preamble == 0xAAAA) //wenn = 0xAAAA daten im alten Format
            {
                this.Preamble = 0;
                this.HeaderVersion = (UInt16)(getValue(value, 2, 2, 0));
                this.ProductCode = (UInt16)(getValue(value, 4, 2, 0));
                this.ProductVersion = getValue(value, 6, 2, 2).ToString("00.00");
                this.EntryMax = (Int32)(getValue(value, 8, 1, 0));
                this.EntryCount = (Int32)(getValue(value, 12, 1, 0));
                this.IndexEntry = (Int32)(getValue(value, 13, 1, 0));
                this.Checksum = (Int32)(getValue(value, 14, 1, 0));
            }
            else
            {
                // The CRC-16 with start value 0xFFFF over the first 16 bytes, including the stored
                // checksum at bytes 14-15, must come out 0 for the block to be read.
                if (CRC16.Calc(value, 0, 0x10, 0xFFFF) == 0)
                {
                    // HeaderType and HeaderVersion are single bytes here, so byte 0 is also the
                    // low byte of the Preamble read above.
                    this.HeaderType = value[0];
                    this.HeaderVersion = value[1];
                    // Only bit 0 of byte 2 is kept.
                    this.RecordAttribute.WriteProtection = (byte)(0x01 & value[2]);
                    this.ProductCode = (UInt16)(getValue(value, 3, 2, 0));
                    // For versions below 3, byte 5 is EntryMax. From version 3 on, byte 5 is the
                    // payload type and EntryMax moves to bytes 7-8, which allows up to 65535
                    // entries.
                    if (this.HeaderVersion < 3)
                    {
                        this.EntryMax = (Int32)(getValue(value, 5, 1, 0));
                    }
                    else
                    {
                        this.PayloadType = (Int32)(getValue(value, 5, 1, 0));
                        this.EntryMax = (Int32)(getValue(value, 7, 2, 0));
                    }
                    // Byte 6 is read in both version branches. ProductVersion is not set in this
                    // format.
                    this.RecordVersion = (byte)(getValue(value, 6, 1, 0));
                    this.Checksum = (Int32)(getValue(value, 14, 2, 0));

                }else
                {
                    throw new Exception("Wrong record CRC");
                }
            }
            return 15;
        }

        /// <summary>
        /// Little-endian unsigned value divided by 10^decimals: bytes 0xB0 0x04 with decimals 2
        /// give 1200 / 100 = 12. There is no bounds check, so if index + objectLength runs past
        /// data, IndexOutOfRangeException is thrown.
        /// </summary>
        private double getValue(byte[] data, int index, int objectLength, int decimals)
        {
            double result = data[index];
            for (int i = 1; i < objectLength; i++)
            {
                result += data[index + i] * Math.Pow(256, i);
            }
            result /= Math.Pow(10, decimals);
            return result;
        }
    }
}
