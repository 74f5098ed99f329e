using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;

namespace DranoDor.LorneNix.Standard.FileData.Menu
{
    /// <summary>
    /// One menu entry, serialized as a fixed-order little-endian record; the order of fields in
    /// getBytes is the file layout.
    /// </summary>
    public class clsFileMenuDataItem : clsByteConverter
    {
        public clsFileMenuDataItem()
        {
            this.Flags = new List<MENU_FLAGS>();
            // 0xFFFF in ID_Min and ID_Max means no button ID range is set.
            this.ID_Min = 0xFFFF;
            this.ID_Max = 0xFFFF;
            this.ItemType = ITEM_TYPE.MAIN_MENU;
            this.RegisterType = REGISTER_TYPE.NONE;
            this.LayoutType = LAYOUT_TYPE.NONE;
        }
        /// <summary>
        /// Eindeutige Elementnummer.
        /// </summary>
        public UInt16 ID { get; set; }
        /// <summary>
        /// Übergeordnetes Menüelement.
        /// Ohne Übergeordnetes Menü → ID_Parent = ID
        /// </summary>
        public UInt16 ID_Parent { get; set; }
        /// <summary>
        /// Menütyp DASHBOARD, MAIN_MENU, SUB_MENU, ...
        /// </summary>
        public ITEM_TYPE ItemType { get; set; }
        /// <summary>
        /// Bestimmt die Reihenfolge innerhalb der Menüebene.
        /// </summary>
        public byte PositionIndex { get; set; }
        /// <summary>
        /// Parametertyp coil=0x01 und holding=0x03
        /// </summary>
        public REGISTER_TYPE RegisterType { get; set; }
        /// <summary>
        /// 1, 2 oder 4 (Byte)
        /// Länge Parameterwert
        /// </summary>
        public byte RegisterLength { get; set; }
        /// <summary>
        /// Parameteradresse. 0x0000 ist erstes Element.
        /// </summary>
        public UInt16 RegisterAddress { get; set; }
        /// <summary>
        /// Startbit bei Maskierung 0-15
        /// </summary>
        public byte StartBit { get; set; }
        /// <summary>
        /// Stopbit bei Maskierung 0-15
        /// </summary>
        public byte StopBit { get; set; }
        /// <summary>
        /// Horizontalen Position im Display - Tabelle
        /// </summary>
        public LAYOUT_TYPE LayoutType { get; set; }
        /// <summary>
        /// Berechtigung
        /// </summary>
        public UInt16 AccessLevel { get; set; }
        /// <summary>
        /// Flags
        /// </summary>
        public List<MENU_FLAGS> Flags { get; set; }
        /// <summary>
        /// Menüversatz
        /// </summary>
        public UInt16 Offset { get; set; }
        /// <summary>
        /// Faktor
        /// </summary>
        public double Multiplicator { get; set; }
        /// <summary>
        /// Einheit SI
        /// </summary>
        public UInt16 Unit { get; set; }
        /// <summary>
        /// Minimum in SI
        /// </summary>
        public UInt16 Min { get; set; }
        /// <summary>
        /// Maximum in SI
        /// </summary>
        public UInt16 Max { get; set; }
        /// <summary>
        /// Falls Button, dann die beiden ID's angegeben für
        /// lowerID - upperID (Byte Endian = Windows = LITTLE ENDIAN!)
        /// </summary>
        public UInt16 ID_Min { get; set; }
        /// <summary>
        /// Falls Button, dann die beiden ID's angegeben für
        /// lowerID - upperID (Byte Endian = Windows = LITTLE ENDIAN!)
        /// </summary>
        public UInt16 ID_Max { get; set; }
        /// <summary>
        /// Gibt die Byte als Array zurück
        /// </summary>
        /// <returns></returns>
        public byte[] getBytes()
        {
            // Layout: ID, ID_Parent, then one byte each for ItemType, PositionIndex, RegisterType,
            // RegisterLength, then RegisterAddress, StartBit, StopBit, LayoutType, flags,
            // AccessLevel, Offset, Multiplicator, Unit, Min, Max, ID_Min, ID_Max.
            List<byte> answ = new List<byte>();
            answ.AddRange(getBytes(this.ID, ENDIAN.LITTLE));
            answ.AddRange(getBytes(this.ID_Parent, ENDIAN.LITTLE));
            // The enum is written as one byte, so only values 0-255 keep their meaning.
            answ.Add((byte)this.ItemType);
            answ.Add(PositionIndex);
            answ.Add((byte)this.RegisterType);
            answ.Add(RegisterLength);
            answ.AddRange(getBytes(this.RegisterAddress, ENDIAN.LITTLE));
            answ.Add(StartBit);
            answ.Add(StopBit);
            answ.Add((byte)this.LayoutType);
            // The flag list is ORed into one byte; duplicate flags have no effect, and an empty
            // list gives 0.
            byte flgControl = 0;
            foreach (MENU_FLAGS f in Flags)
            {
                flgControl |= (byte)f;
            }
            answ.Add(flgControl);
            answ.AddRange(getBytes(this.AccessLevel, ENDIAN.LITTLE));
            answ.AddRange(getBytes(this.Offset, ENDIAN.LITTLE));
            // Multiplicator is a double, so its width depends on the double overload of getBytes
            // rather than the 2 bytes used by the other fields.
            answ.AddRange(getBytes(this.Multiplicator, ENDIAN.LITTLE));
            answ.AddRange(getBytes(this.Unit, ENDIAN.LITTLE));
            answ.AddRange(getBytes(this.Min, ENDIAN.LITTLE));
            answ.AddRange(getBytes(this.Max, ENDIAN.LITTLE));
            answ.AddRange(getBytes(this.ID_Min, ENDIAN.LITTLE));
            answ.AddRange(getBytes(this.ID_Max, ENDIAN.LITTLE));
            return answ.ToArray();
        }
    }
    public enum ITEM_TYPE : int
    {
        DASHBOARD = 1,
        MAIN_MENU = 2,
        SUB_MENU = 3,
        LANGUAGE_SELECTION = 5,
        EVENTS = 6,
        RESET = 7,
        BACKGROUND_LIGHT = 8,
        READ_DEVICE_IDENTIFICATION = 9,
        PARAMETER = 10,
        HIDDEN_PARAMETER = 11,
        HEADER_ICON_STOP = 20,
        HEADER_ICON_BAR2 = 21,
        HEADER_ICON_BAR1 = 22,
        HEADER_ICON_STATUS = 23,
        HEADER_ICON_ON_OFF = 24,
        BUTTON_LEFT = 30,
        BUTTON_RIGHT = 31,
        BUTTON_POWER = 32,
        BUTTON_HELP = 33,
    }
    /// <summary>
    /// Bit values that are ORed into the single flag byte of an item; bits 0x10 and 0x20 are not
    /// assigned.
    /// </summary>
    public enum MENU_FLAGS : int
    {
        DASHBOARD = 0x01,
        READ_ACCESS_LEVEL = 0x02,
        WRITE_ACCESS_LEVEL = 0x04,
        FLAG_LANGUAGE = 0x08,
        FLAG_MODE = 0x40,
        FLAG_RESET = 0x80,
    }

    public enum LAYOUT_TYPE : int
    {
        NONE = 0,
        UNSIGNED_AV = 1,
        SIGNED_AV = 2,
        TIME = 10,
        DATA = 11,
        MODE = 12,
        PIN = 13,
        ENUM_PER_VALUE = 18,
        ENUM_PER_BIT = 19,
        ICON_FU_BASIC = 20,
        ICON_FU_UNI = 21,
        BUTTON_DASHBOARD = 30,
        BUTTON_MAIN_MENU = 31,
        BUTTON_SUB_MENU = 32,
        BUTTON_PARAMETER = 33,
        BUTTON_PARAM_EDIT = 34,
        BUTTON_PARAM_MULTI_EDIT = 35
    }

    /// <summary>
    /// Numbers stored in the RegisterType byte of an item.
    /// </summary>
    public enum REGISTER_TYPE : int
    {
        NONE = 0,
        COIL = 1,
        HOLDING = 3,
        INPUT = 4
    }
}
