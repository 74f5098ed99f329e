/*
 * Carries the menu properties read from one object. These are its ID, type and version and a
 * menu-system version string, settings such as language, view, start/stop enable, contrast,
 * backlight values and access level, and the IDs and sources of the main menu, the start object
 * and the object list. The class stands alone and does not derive from clsObjectHeader. Apart from
 * removing NUL characters from VersionMenuSystem, every setter stores its value unchanged. Nothing
 * here checks ranges or links the fields to each other.
 */
using System;

namespace DranoDor.ModbusBase.Menu
{
    public class clsObjectMenuProperties
    {
        /// <summary>
        /// A byte, while the object IDs in clsObjectHeader and clsObjectIdList are UInt16, so an ID
        /// above 255 does not fit here.
        /// </summary>
        private byte _ObjectId;
        private ObjectTypes _ObjectType;
        /// <summary>
        /// The only field with an explicit initializer, and it equals the default 0 that the other
        /// numeric fields get anyway.
        /// </summary>
        private UInt16 _ObjectVersion = 0;
        /// <summary>
        /// Null until assigned. The VersionMenuSystem setter removes NUL characters and throws
        /// NullReferenceException on null.
        /// </summary>
        private string _VersionMenuSystem;
        private UInt16 _Language;
        private UInt16 _View;
        private UInt16 _EnableStartStop;
        private UInt16 _DisplayContrast;
        /// <summary>
        /// The four backlight values are independent UInt16 fields; nothing here relates the active
        /// and inactive values or the delay and dimming times.
        /// </summary>
        private UInt16 _BacklightAktiv;
        private UInt16 _BacklightInaktiv;
        private UInt16 _BacklightDelayTime;
        private UInt16 _BacklightDimmingTime;
        /// <summary>
        /// UInt16 here, whereas clsParameter.AccessLevel is a byte.
        /// </summary>
        private UInt16 _Accesslevel;
        /// <summary>
        /// The two source fields are bytes and the ID fields are UInt16; this class stores both
        /// kinds without interpreting them.
        /// </summary>
        private byte _MEI107_Source;
        private UInt16 _MainMenuID;
        private UInt16 _MEI107_StartObjectID;
        private byte _MB_DATA_Source;
        /// <summary>
        /// Holds the number of the object list, while ObjectList holds the list object itself.
        /// Setting one does not update the other, so the two can disagree.
        /// </summary>
        private UInt16 _MEI107_ID_ObjectList;
        /// <summary>
        /// Null until a caller assigns a clsObjectIdList.
        /// </summary>
        private clsObjectIdList _ObjectList;

        public byte ObjectId
        {
            get
            {
                return _ObjectId;
            }
            set
            {
                _ObjectId = value;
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

        public string VersionMenuSystem
        {
            get
            {
                return _VersionMenuSystem;
            }

            set
            {
                _VersionMenuSystem = value.Replace("\0", "");
            }
        }

        public UInt16 Language
        {
            get
            {
                return _Language;
            }

            set
            {
                _Language = value;
            }
        }

        public UInt16 View
        {
            get
            {
                return _View;
            }

            set
            {
                _View = value;
            }
        }

        public UInt16 EnableStartStop
        {
            get
            {
                return _EnableStartStop;
            }

            set
            {
                _EnableStartStop = value;
            }
        }

        public UInt16 DisplayContrast
        {
            get
            {
                return _DisplayContrast;
            }

            set
            {
                _DisplayContrast = value;
            }
        }

        public UInt16 BacklightAktiv
        {
            get
            {
                return _BacklightAktiv;
            }

            set
            {
                _BacklightAktiv = value;
            }
        }

        public UInt16 BacklightInaktiv
        {
            get
            {
                return _BacklightInaktiv;
            }

            set
            {
                _BacklightInaktiv = value;
            }
        }

        public UInt16 BacklightDelayTime
        {
            get
            {
                return _BacklightDelayTime;
            }

            set
            {
                _BacklightDelayTime = value;
            }
        }

        public UInt16 BacklightDimmingTime
        {
            get
            {
                return _BacklightDimmingTime;
            }

            set
            {
                _BacklightDimmingTime = value;
            }
        }

        public UInt16 Accesslevel
        {
            get
            {
                return _Accesslevel;
            }

            set
            {
                _Accesslevel = value;
            }
        }

        public byte MEI107_Source
        {
            get
            {
                return _MEI107_Source;
            }

            set
            {
                _MEI107_Source = value;
            }
        }

        public UInt16 MainMenuID
        {
            get
            {
                return _MainMenuID;
            }

            set
            {
                _MainMenuID = value;
            }
        }

        public UInt16 MEI107_StartObjectID
        {
            get
            {
                return _MEI107_StartObjectID;
            }

            set
            {
                _MEI107_StartObjectID = value;
            }
        }

        public byte MB_DATA_Source
        {
            get
            {
                return _MB_DATA_Source;
            }

            set
            {
                _MB_DATA_Source = value;
            }
        }


        public UInt16 MEI107_ID_ObjectList
        {
            get
            {
                return _MEI107_ID_ObjectList;
            }

            set
            {
                _MEI107_ID_ObjectList = value;
            }
        }

        public clsObjectIdList ObjectList
        {
            get
            {
                return _ObjectList;
            }
            set
            {
                _ObjectList = value;
            }
        }
    }
}
