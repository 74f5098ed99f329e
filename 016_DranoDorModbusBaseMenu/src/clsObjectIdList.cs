/*
 * Stores an object ID list. It keeps its own list ID, type and version, a count, and three integer
 * lists holding the listed objects' IDs, access levels and sources. It does not derive from
 * clsObjectHeader, though it repeats the type and version fields. clsObjectMenuProperties refers
 * to one of these through its ObjectList property.
 */
using System;
using System.Collections.Generic;

namespace DranoDor.ModbusBase.Menu
{
    public class clsObjectIdList
    {
        private UInt16 _MEI107_ListId;
        private ObjectTypes _ObjectType;
        private UInt16 _ObjectVersion;
        /// <summary>
        /// A byte, so the count can be at most 255. Nothing here keeps it equal to the length of
        /// the three lists, and the lists can also differ in length from one another.
        /// </summary>
        private byte _NumberOfObjects;
        /// <summary>
        /// All three lists start empty, and their setters replace the whole list reference.
        /// </summary>
        private List<int> _AccessLevelOfObjects = new List<int>();
        private List<int> _SourceOfObjects = new List<int>();
        private List<int> _IDs = new List<int>();

        public UInt16 MEI107_ListId
        {
            get
            {
                return _MEI107_ListId;
            }

            set
            {
                _MEI107_ListId = value;
            }
        }

        public ObjectTypes ObjectType
        {
            get
            {
                return _ObjectType;
            }

            set
            {
                _ObjectType = value;
            }
        }

        public UInt16 ObjectVersion
        {
            get
            {
                return _ObjectVersion;
            }

            set
            {
                _ObjectVersion = value;
            }
        }

        public byte NumberOfObjects
        {
            get
            {
                return _NumberOfObjects;
            }

            set
            {
                _NumberOfObjects = value;
            }
        }

        public List<int> AccessLevelOfObjects
        {
            get
            {
                return _AccessLevelOfObjects;
            }

            set
            {
                _AccessLevelOfObjects = value;
            }
        }

        public List<int> SourceOfObjects
        {
            get
            {
                return _SourceOfObjects;
            }

            set
            {
                _SourceOfObjects = value;
            }
        }

        public List<int> IDs
        {
            get
            {
                return _IDs;
            }

            set
            {
                _IDs = value;
            }
        }
    }
}
