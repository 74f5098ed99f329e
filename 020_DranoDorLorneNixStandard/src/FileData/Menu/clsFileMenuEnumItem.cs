/*
 * Serializes one enumeration entry: the menu item ID, text ID, value and position index, written
 * little-endian in that fixed order with no padding. Each entry's length therefore comes from
 * these four fields alone.
 */
using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;

namespace DranoDor.LorneNix.Standard.FileData.Menu
{
    public class clsFileMenuEnumItem : clsByteConverter
    {
        public UInt16 ID_Menu { get; set; }
        public UInt16 ID_Text { get; set; }
        public UInt16 Value { get; set; }
        public byte PositionIndex { get; set; }
        public byte[] getBytes()
        {
            List<byte> answ = new List<byte>();
            answ.AddRange(getBytes(this.ID_Menu, ENDIAN.LITTLE));
            answ.AddRange(getBytes(this.ID_Text, ENDIAN.LITTLE));
            answ.AddRange(getBytes(this.Value, ENDIAN.LITTLE));
            answ.AddRange(getBytes(PositionIndex, ENDIAN.LITTLE));
            return answ.ToArray();
        }
    }
}
