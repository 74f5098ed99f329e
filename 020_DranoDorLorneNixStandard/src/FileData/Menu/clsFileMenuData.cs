/*
 * Builds a binary menu file: a header padded to 32 bytes, then a fixed body of version, creation
 * time and register limits padded up to byte 62, then an item count and each clsFileMenuDataItem's
 * bytes in list order. The constructors prepare a default header and an empty item list. getBytes
 * is the only output path and reads every property at the moment it is called.
 */
using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;
using DranoDor.LorneNix.Standard.SharedData;

namespace DranoDor.LorneNix.Standard.FileData.Menu
{
    public class clsFileMenuData : clsByteConverter
    {
        private const int FIX_START_ADD = 32;
        /// <summary>
        /// The header uses data type 7 and record type 12, the same values clsFileMenuEnum sets,
        /// and CreationDate captures the current local time.
        /// </summary>
        public clsFileMenuData(String name, ushort productCode)
        {
            Items = new List<clsFileMenuDataItem>();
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
        /// Chains to the other constructor for the item list and timestamp, then replaces its
        /// header. The given header is kept as is, apart from Offset, which getBytes overwrites.
        /// </summary>
        public clsFileMenuData(clsFileDataHeader header) 
            :
            this("", 0)
        {
            this.Header = header;
        }

        public clsFileDataHeader Header { get; set; }
        public UInt16 Version { get; set; }
        public clsFileMenuTimeStamp CreationDate { get; set; }
        public UInt16 HoldingRegisterCount { get; set; }
        public UInt16 InputRegisterCount { get; set; }
        public UInt16 CoilRegisterCount { get; set; }
        public UInt16 MaxRegisterPerCommand { get; set; }
        public UInt16 MaxFrameSize { get; set; }
        public UInt16 ItemCount { get; set; }
        public List<clsFileMenuDataItem> Items { get; set; }
        public byte[] getBytes(bool refreshItemCount)
        {
            // With false, the stored ItemCount is written even when it no longer matches
            // Items.Count.
            if (refreshItemCount)
                ItemCount = (UInt16)this.Items.Count;
            List<byte> answ = new List<byte>();
            string msg = "";
            // Offset is set before the header is serialized so that the emitted header bytes carry
            // it.
            Header.Offset = FIX_START_ADD;
            answ.AddRange(Header.getHeaderWithCRC(ref msg));
            // The body starts at byte 32 only if the header is at most 32 bytes long; a longer
            // header shifts every field that follows.
            while (answ.Count < FIX_START_ADD)
            {
                answ.Add(0);
            }
            answ.AddRange(getBytes(this.Version, ENDIAN.LITTLE));
            answ.AddRange(this.CreationDate.getBytes());
            answ.AddRange(this.getBytes(this.HoldingRegisterCount, ENDIAN.LITTLE));
            answ.AddRange(this.getBytes(this.InputRegisterCount, ENDIAN.LITTLE));
            answ.AddRange(this.getBytes(this.CoilRegisterCount, ENDIAN.LITTLE));
            answ.AddRange(this.getBytes(this.MaxRegisterPerCommand, ENDIAN.LITTLE));
            answ.AddRange(this.getBytes(this.MaxFrameSize, ENDIAN.LITTLE));
            // Version at 32, the 8-byte timestamp at 34 and five 16-bit counts at 42 end at byte
            // 52. Bytes 52 to 61 are zero, so ItemCount sits at 62 and the first item at 64.
            while (answ.Count <= 61)
            {
                answ.Add(0);
            }
            answ.AddRange(this.getBytes(this.ItemCount, ENDIAN.LITTLE));
            foreach (clsFileMenuDataItem item in this.Items)
            {
                answ.AddRange(item.getBytes());
            }
            return answ.ToArray();
        }
    }
}
