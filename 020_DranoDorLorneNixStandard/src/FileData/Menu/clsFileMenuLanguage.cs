/*
 * Reads and writes a binary language file: a header padded to 32 bytes, then the version, creation
 * time, a 4-byte language code and a 12-byte code page name, zeros up to byte 62, an item count
 * and fixed 28-byte text entries. getBytes lays this out from absolute offset 0. setBytes parses
 * only the body and expects start to point at byte 32, so both follow one layout.
 */
using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;
using DranoDor.LorneNix.Standard.SharedData;

namespace DranoDor.LorneNix.Standard.FileData.Menu
{
    public class clsFileMenuLanguage : clsByteConverter
    {
        private const int FIX_START_ADD = 32;
        /// <summary>
        /// The header-based constructors chain here too, so they also get Version 1; the name-based
        /// constructor leaves Version at 0.
        /// </summary>
        public clsFileMenuLanguage()
        :
            this("","",0)
        {
            Version = 1;
        }

        private String CODING_PAGE = "ISO-8859-1";
        public clsFileMenuLanguage(String name, String languageCode, ushort productCode)
        {
            LanguageCode = languageCode;
            CreationDate = new clsFileMenuTimeStamp();
            Items = new List<clsFileMenuLanguageItem>();
            Header = new clsFileDataHeader() {
                DataType = 6,
                HeaderType = 1,
                HeaderVersion = 1,
                ListSize = 0,
                ProductCodeDevice = productCode,
                RecordAttributes = new clsRecordAttributes() { RecordType = 11, WriteProtection = 1 },
                VersionIdentification = name
            };
        }

        /// <summary>
        /// Stores the code page name in the CodePage property, which getBytes writes into the file.
        /// </summary>
        public clsFileMenuLanguage(String name, String languageCode, String codePage, ushort productCode)
            :
            this(name, languageCode, productCode)
        {
            CODING_PAGE = codePage;
            CodePage = CODING_PAGE;
        }

        public clsFileMenuLanguage(clsFileDataHeader header, String languageCode)
        : 
            this()
        {
            this.Header = header;
        }

        public clsFileMenuLanguage(clsFileDataHeader header, String languageCode, String codePage)
        :
            this()
        {
            CODING_PAGE = codePage;
            this.Header = header;
        }


        public clsFileDataHeader Header { get; set; }
        public UInt16 Version { get; set; }
        public clsFileMenuTimeStamp CreationDate { get; set; }
        public String LanguageCode { get; set; }
        public String CodePage { get; set; }
        public UInt16 ItemCount { get; set; }
        public List<clsFileMenuLanguageItem> Items { get; set; }
        /// <summary>
        /// With start = 32 the offsets match getBytes: version at 32, timestamp at 34, language
        /// code at 42, code page at 46, count at 62 and first item at 64. Items are appended to the
        /// existing list, so any items already held are kept.
        /// </summary>
        public void setBytes(byte[] value, int start)
        {
            this.Version = value[0 + start];
            this.CreationDate.setBytes(value, 2 + start);
            this.LanguageCode = getString(value, 10 + start, 4);
            this.CodePage = getString(value, 14 + start, 12);
            this.ItemCount = getUShort(value, 30 + start, ENDIAN.LITTLE);
            // Items follow the count, at +32.
            int pos = 32 + start;
            for (int i = 0; i < this.ItemCount; i++)
            {
                clsFileMenuLanguageItem n = new clsFileMenuLanguageItem();
                n.setBytes(value, pos);
                Items.Add(n);
                // Each entry advances by its fixed 28-byte length, so with start 32 the second
                // item is read at 64 + 28 = 92.
                pos += n.objectLength();
            }
        }
        public byte[] getBytes(bool refreshItemCount)
        {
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
            answ.AddRange(getBytesFromASCII(this.LanguageCode,true,4));
            answ.AddRange(getBytesFromASCII(this.CodePage, true, 12));
            // When each takes its fixed width, the language code and code page end at byte 58.
            // Bytes 58 to 61 are zero, putting ItemCount at 62.
            while (answ.Count <= 61)
            {
                answ.Add(0);
            }
            answ.AddRange(this.getBytes(this.ItemCount, ENDIAN.LITTLE));
            foreach (clsFileMenuLanguageItem item in this.Items)
            {
                answ.AddRange(item.getBytes());
            }
            return answ.ToArray();
        }
    }
}
