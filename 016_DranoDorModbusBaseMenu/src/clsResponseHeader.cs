/*
 * Models a menu response. clsResponseHeader holds the function code, MEI type, object ID,
 * MoreFollows byte, next sub-ID and object count. clsResponseObject adds a list of
 * clsResponseSubs, and each clsResponseSubs carries a sub-ID, a length byte and a list of data
 * bytes. clsObject derives from clsResponseObject, so every clsObject also keeps these raw parts.
 */
using System.Collections.Generic;
using System;

namespace DranoDor.ModbusBase.Menu
{
    public class clsResponseSubs
    {
        private byte _SubID;
        /// <summary>
        /// A byte, so at most 255. It is stored separately and not checked against
        /// ObjectData.Count.
        /// </summary>
        private byte _ObjectLength;
        public byte SubID
        {
            get
            {
                return _SubID;
            }

            set
            {
                _SubID = value;
            }
        }

        public byte ObjectLength
        {
            get
            {
                return _ObjectLength;
            }

            set
            {
                _ObjectLength = value;
            }
        }
        List<byte> _ObjectData = new List<byte>();

        public List<byte> ObjectData
        {
            get
            {
                return _ObjectData;
            }

            set
            {
                _ObjectData = value;
            }
        }
    }

    public class clsResponseHeader
    {
        /// <summary>
        /// Repeats the constant in clsRequest. The two are separate constants, and both are 0x6B
        /// (107).
        /// </summary>
        public const byte Functioncode = 0x6B; // Menu Functioncode 107

        private byte _MEI_type = 0x02;

        private UInt16 _ObjectID = new UInt16();
        /// <summary>
        /// MoreFollows, NextSubID and NumberOfObjects all start at 0 and are stored as given.
        /// </summary>
        private byte _MoreFollows = 0x00;
        private byte _NextSubID = 0x00;
        private byte _NumberOfObjects = 0x00;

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

        public byte MoreFollows
        {
            get { return _MoreFollows; }
            set { _MoreFollows = value; }
        }

        public byte NextSubID
        {
            get { return _NextSubID; }
            set { _NextSubID = value; }
        }

        public byte NumberOfObjects
        {
            get { return _NumberOfObjects; }
            set { _NumberOfObjects = value; }
        }
    }
    public class clsResponseObject : clsResponseHeader
    {
        /// <summary>
        /// A public field that starts as an empty list; callers add clsResponseSubs entries to it
        /// or replace the list.
        /// </summary>
        public List<clsResponseSubs> ResponseSubs = new List<clsResponseSubs>();
    }
}
