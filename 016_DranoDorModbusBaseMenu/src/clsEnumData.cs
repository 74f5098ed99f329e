/*
 * Holds an enumeration table. clsEnumData carries the table's ID, object type, version and
 * parameter count, and its EnumObjectList collects clsEnumObject entries, each pairing an integer
 * value with a description. Both classes only store what they are given, except that descriptions
 * lose their NUL characters when assigned.
 */
using System.Collections.Generic;

namespace DranoDor.ModbusBase.Menu
{
    public class clsEnumData
    {
        private ushort _MEI107_ObjectID;

        private ObjectTypes _ObjectType;

        private ushort _ObjectVersion;

        /// <summary>
        /// Stored as given and never updated from EnumObjectList.Count, so the count and the list
        /// length can differ.
        /// </summary>
        private byte _NumberOfParameter;

        #region Zugriffsmethoden
        public ushort MEI107_ObjectID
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

        public ushort ObjectVersion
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

        public byte NumberOfParameter
        {
            get
            {
                return _NumberOfParameter;
            }

            set
            {
                _NumberOfParameter = value;
            }
        }
        #endregion

        /// <summary>
        /// A public field rather than a property, so callers can replace the list as well as add to
        /// it; it starts as an empty list.
        /// </summary>
        public System.Collections.Generic.List<clsEnumObject> EnumObjectList = new List<clsEnumObject>();
    }

    public class clsEnumObject
    {
        private int _EnumValue;
        private string _EnumDescription="";

        public int EnumValue
        {
            get
            {
                return _EnumValue;
            }

            set
            {
                _EnumValue = value;
            }
        }

        public string EnumDescription
        {
            get
            {
                return _EnumDescription;
            }

            set
            {
                // Removes every NUL character, so "Off\0\0" becomes "Off"; assigning null throws
                // NullReferenceException.
                _EnumDescription = value.Replace("\0", "");
            }
        }
    }
}
