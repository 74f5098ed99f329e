/*
 * Holds the fields shared by clsObjectData, clsObjectMenu and clsObjectText, which inherit this
 * object ID, object type, version, parameter properties, multipage ID, help object ID and status
 * from it. Every property stores and returns its backing field with no checks or conversion. Each
 * field keeps its type's default value until it is set.
 */
using System;

namespace DranoDor.ModbusBase.Menu
{
    public class clsObjectHeader
    {
        private UInt16 _MEI107_ObjectID;
        private ObjectTypes _ObjectType;
        private UInt16 _ObjectVersion;
        /// <summary>
        /// A single 16-bit value kept whole; nothing here splits it into separate flags or fields.
        /// </summary>
        private UInt16 _ParameterProperties;
        private UInt16 _MEI107_MultiPageID;
        private UInt16 _MEI107_HelpObjectID;
        /// <summary>
        /// Of type MOStats, unlike the UInt16 fields above; this class only stores it.
        /// </summary>
        private MOStats _ObjectStatus;


        public UInt16 MEI107_ObjectID
        {
            get
            {
                return _MEI107_ObjectID;
            }
            set
            {
                _MEI107_ObjectID = value;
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

        public UInt16 ParameterProperties
        {
            get
            {
                return _ParameterProperties;
            }

            set
            {
                _ParameterProperties = value;
            }
        }

        public ushort MEI107_MultiPageID
        {
            get
            {
                return _MEI107_MultiPageID;
            }

            set
            {
                _MEI107_MultiPageID = value;
            }
        }

        public ushort MEI107_HelpObjectID
        {
            get
            {
                return _MEI107_HelpObjectID;
            }

            set
            {
                _MEI107_HelpObjectID = value;
            }
        }

        public MOStats ObjectStatus
        {
            get
            {
                return _ObjectStatus;
            }

            set
            {
                _ObjectStatus = value;
            }
        }
    }
}
