/*
 * Holds the fields of a menu request with function code 0x6B: MEI type, object ID, sub-ID and
 * language, each a plain stored value.
 */
using System;

namespace DranoDor.ModbusBase.Menu
{
    /// <summary>
    /// Has no access modifier, so it is internal and visible only inside its assembly.
    /// </summary>
    class clsRequest
    {
        public const byte Functioncode = 0x6B; // Menu Functioncode 107

        private byte _MEI_type = 0x02;

        /// <summary>
        /// new UInt16() is 0, so ObjectID, SubID and Language all start at 0, while MEI_type starts
        /// at 0x02.
        /// </summary>
        private UInt16 _ObjectID = new UInt16();
        private byte _SubID = 0x00;
        private byte _Language = 0x00;

        public byte MEI_type
        {
            get { return _MEI_type; }
            set { _MEI_type = value; }
        }

        public UInt16 ObjectID
        {
            get { return _ObjectID; }
            set { _ObjectID = value; }
        }

        public byte SubID
        {
            get { return _SubID; }
            set { _SubID = value; }
        }

        public byte Language
        {
            get { return _Language; }
            set { _Language = value; }
        }
    }
}
