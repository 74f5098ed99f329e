/*
 * Encodes one language text as a 28-byte record: a little-endian 16-bit ID followed by the text in
 * a 26-byte field, zero-padded. objectLength gives the parent parser the fixed stride between
 * records.
 */
using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;

namespace DranoDor.LorneNix.Standard.FileData.Menu
{
    public class clsFileMenuLanguageItem : clsByteConverter
    {
        public clsFileMenuLanguageItem()
        {

        }
        private String CODING_PAGE = "ISO-8859-1";
        public clsFileMenuLanguageItem(String codePage)
        {
            CODING_PAGE = codePage;
        }
        public int objectLength()
        {
            return 2 + VALUE_LENGTH;
        }
        private const int VALUE_LENGTH = 0x1A;
        private const int ID_LENGTH = 0x02;
        public UInt16 ID { get; set; }
        public String Value { get; set; }
        public void setBytes(byte[] value, int start)
        {
            this.ID = getUShort(value, start, ENDIAN.LITTLE);
            this.Value = getString(value, start + ID_LENGTH, VALUE_LENGTH);
        }
        public byte[] getBytes()
        {
            List<byte> answ = new List<byte>();
            answ.AddRange(getBytes(this.ID, ENDIAN.LITTLE));
            // Texts of 26 or more characters are cut to 25, so a 30-character text becomes 25.
            // This rewrites the Value property itself, and a null Value throws here.
            if (Value.Length >= VALUE_LENGTH)
            {
                Value = Value.Substring(0, 25);
            }
            answ.AddRange(getBytesFromString(this.Value, CODING_PAGE,true));
            // Shorter texts are padded with zeros up to the 28-byte record length.
            while (answ.Count < 2+VALUE_LENGTH)
            {
                answ.Add(0);
            }
            return answ.ToArray();
        }
    }
}
