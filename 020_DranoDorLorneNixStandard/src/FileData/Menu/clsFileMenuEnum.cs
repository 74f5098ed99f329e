/*
 * Builds a binary enumeration file with the same frame as the menu data file: a header padded to
 * 32 bytes, the version and creation time, zeros up to byte 62, an item count, then each
 * clsFileMenuEnumItem's bytes in list order. The header defaults match clsFileMenuData, with data
 * type 7 and record type 12.
 */
using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;
using DranoDor.LorneNix.Standard.SharedData;

namespace DranoDor.LorneNix.Standard.FileData.Menu
{
    public class clsFileMenuEnum : clsByteConverter
    {
        private const int FIX_START_ADD = 32;
        public clsFileMenuEnum(String name, ushort productCode)
        {
            Items = new List<clsFileMenuEnumItem>();
            CreationDate = new clsFileMenuTimeStamp();
            Header = new clsFileDataHeader()
            {
                DataType = 7,
                HeaderType = 1,
                HeaderVersion = 1,
                ListSize = 0,
                ProductCodeDevice = productCode,
                RecordAttributes = new clsRecordAttributes() { RecordType = 12, WriteProtection = 1 },
                VersionIdentification = name
            };
        }
        /// <summary>
        /// Keeps the empty item list and fresh timestamp from the chained constructor and swaps in
        /// the given header.
        /// </summary>
        public clsFileMenuEnum(clsFileDataHeader header)
            :
            this("", 0)
        {
            this.Header = header;
        }
        public clsFileDataHeader Header { get; set; }
        public UInt16 Version { get; set; }
        public clsFileMenuTimeStamp CreationDate { get; set; }
        public UInt16 ItemCount { get; set; }
        public List<clsFileMenuEnumItem> Items { get; set; }
        public byte[] getBytes(bool refreshItemCount)
        {
            // Passing false writes ItemCount as stored, even when it no longer matches
            // Items.Count.
            if (refreshItemCount)
                ItemCount = (UInt16)this.Items.Count;
            List<byte> answ = new List<byte>();
            String msg = "";
            Header.Offset = FIX_START_ADD;
            answ.AddRange(Header.getHeaderWithCRC(ref msg));
            while (answ.Count < FIX_START_ADD)
            {
                answ.Add(0);
            }
            answ.AddRange(getBytes(this.Version, ENDIAN.LITTLE));
            answ.AddRange(this.CreationDate.getBytes());
            // Version at 32 and the 8-byte timestamp end at byte 42. Bytes 42 to 61 are zero,
            // leaving ItemCount at 62 and the first item at 64.
            while (answ.Count <= 61)
            {
                answ.Add(0);
            }
            answ.AddRange(this.getBytes(this.ItemCount, ENDIAN.LITTLE));
            foreach (clsFileMenuEnumItem item in this.Items)
            {
                answ.AddRange(item.getBytes());
            }
            return answ.ToArray();
        }
    }
}
