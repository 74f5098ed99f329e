using NLog;
using System;
using System.Collections.Generic;
#region Usings
using ElbeVex.ModbusConnection;
#endregion Usings

// All other using inlcudes shall be put here in alphabetic name order

namespace DranoDor.ModBusBase
{
    /// <summary>
    /// Sturcture to provide a buffer with data, its type and timestamp
    /// </summary>
    public class clsBufferTimeStamp
    {

        /// <summary>
        /// Type of receive buffer, receive, send or exception
        /// </summary>
        public SendReceiveType type;

        /// <summary>
        /// TimeStamp
        /// </summary>
        public DateTime timeStamp;

        /// <summary>
        /// received buffer
        /// </summary>
        public List<byte> buffer = new List<byte>();

    }
    #region ReadDeviceIdentification
    /// <summary>
    ///  an Slav
    /// </summary>
    internal class clsRequest
    {

        /// <summary>
        /// Modbus function code
        /// </summary>
        public const byte Functioncode = 0x6B;//107;

        /// <summary>
        /// Starts at 0x2; the setter stores any other value unchanged.
        /// </summary>
        private byte _MEI_type = 0x2;

        /// <summary>
        /// Modbus MEI type
        /// </summary>
        public byte MEI_type
        {
            get { return _MEI_type; }
            set { _MEI_type = value; }
        }

        private ushort _ObjectID;
        /// <summary>
        /// Object ID of the reded object
        /// </summary>
        public ushort ObjectID
        {
            get { return _ObjectID; }
            set { _ObjectID = value; }
        }

        private byte _SubID;
        /// <summary>
        /// SubID wchich shall be read
        /// </summary>
        public byte SubID
        {
            get { return _SubID; }
            set { _SubID = value; }
        }

        private byte _Language;
        /// <summary>
        /// Language of the text shall be read
        /// </summary>
        public byte Language
        {
            get { return _Language; }
            set { _Language = value; }
        }
    }
    #endregion ReadDeviceIdentification
    #region clsObjects
    /// <summary>
    /// Object Menu Properties
    /// </summary>
    public class clsObjectMenuProperties
    {
        /// <summary>
        /// Range 0 to 255; unlike the ushort object IDs in the other classes, a wider ID cannot be
        /// held here.
        /// </summary>
        private byte _ObjectId;
        /// <summary>
        /// Properties Object ID
        /// </summary>
        public byte ObjectId
        {
            get { return _ObjectId; }
            set { _ObjectId = value; }
        }

        private ObjectTypes _ObjectType;
        /// <summary>
        /// Proterties Object Type
        /// </summary>
        public ObjectTypes ObjectType
        {
            get { return _ObjectType; }
            set { _ObjectType = value; }
        }

        private ushort _ObjectVersion;
        /// <summary>
        /// Properties Object Version
        /// </summary>
        public ushort ObjectVersion
        {
            get { return _ObjectVersion; }
            set { _ObjectVersion = value; }
        }

        private string _VersionMenuSystem;
        /// <summary>
        /// Version of the menusystem (String)
        /// </summary>
        public string VersionMenuSystem
        {
            get { return _VersionMenuSystem; }
            // Removes every NUL character, embedded ones too, not only trailing padding. The field
            // is null until first set, and assigning null throws NullReferenceException.
            set { _VersionMenuSystem = value.Replace("\0", ""); }
        }

        private ushort _Language;
        /// <summary>
        /// Language IDs
        /// </summary>
        public ushort Language
        {
            get { return _Language; }
            set { _Language = value; }
        }

        private ushort _View;
        /// <summary>
        /// View
        /// </summary>
        public ushort View
        {
            get { return _View; }
            set { _View = value; }
        }

        private ushort _EnableStartStop;
        /// <summary>
        /// Enable start/stop buttons
        /// </summary>
        public ushort EnableStartStop
        {
            get { return _EnableStartStop; }
            set { _EnableStartStop = value; }
        }

        private ushort _DisplayContrast;
        /// <summary>
        /// Display contrast
        /// </summary>
        public ushort DisplayContrast
        {
            get { return _DisplayContrast; }
            set { _DisplayContrast = value; }
        }

        private ushort _BacklightAktiv;
        /// <summary>
        /// Times for display backlight aktiv
        /// </summary>
        public ushort BacklightAktiv
        {
            get { return _BacklightAktiv; }
            set { _BacklightAktiv = value; }
        }

        private ushort _BacklightInaktiv;
        /// <summary>
        /// Times for display backlight inaktiv
        /// </summary>
        public ushort BacklightInaktiv
        {
            get { return _BacklightInaktiv; }
            set { _BacklightInaktiv = value; }
        }

        private ushort _BacklightDelayTime;
        /// <summary>
        /// Backlight delay time
        /// </summary>
        public ushort BacklightDelayTime
        {
            get { return _BacklightDelayTime; }
            set { _BacklightDelayTime = value; }
        }

        private ushort _BacklightDimmingTime;
        /// <summary>
        /// Backlight dimming time
        /// </summary>
        public ushort BacklightDimmingTime
        {
            get { return _BacklightDimmingTime; }
            set { _BacklightDimmingTime = value; }
        }

        private ushort _Accesslevel;
        /// <summary>
        /// Accesslevel
        /// 0:LTU program
        /// 1:LTU service
        /// 2:LTU Wiz
        /// 3:Service
        /// 4:Wiz
        /// 5:Administrator
        /// </summary>
        public ushort Accesslevel
        {
            // The setter does not restrict the value to the listed levels 0 to 5.
            get { return _Accesslevel; }
            set { _Accesslevel = value; }
        }

        private byte _MEI107_Source;
        /// <summary>
        /// Source selector from main menu
        /// 
        /// 1 Device specific data in the device
        /// 2 Message data from the message buffer
        /// 3 Source of a command variable is the command itself
        /// 255 Standard data, but no external data
        /// </summary>
        public byte MEI107_Source
        {
            // Stored as given; values other than 1, 2, 3 and 255 are not rejected.
            get { return _MEI107_Source; }
            set { _MEI107_Source = value; }
        }

        private ushort _MainMenuID;
        /// <summary>
        /// Main menu ID
        /// </summary>
        public ushort MainMenuID
        {
            get { return _MainMenuID; }
            set { _MainMenuID = value; }
        }

        private ushort _MEI107_StartObjectID;
        /// <summary>
        /// Start display ID
        /// </summary>
        public ushort MEI107_StartObjectID
        {
            get { return _MEI107_StartObjectID; }
            set { _MEI107_StartObjectID = value; }
        }

        private byte _MB_DATA_Source;
        /// <summary>
        /// Source for Modbus requests 2040 – 2044
        /// 
        /// 1 Device specific data in the device
        /// 2 Message data from the message buffer
        /// 3 Source of a command variable is the command itself
        /// 255 Standard data, but no external data
        /// </summary>
        public byte MB_DATA_Source
        {
            get { return _MB_DATA_Source; }
            set { _MB_DATA_Source = value; }
        }

        private ushort _MEI107_ID_ObjectList;
        /// <summary>
        /// Modbus ID of the object list
        /// </summary>
        public ushort MEI107_ID_ObjectList
        {
            // Setting this ID does not update ObjectList or its MEI107_ListId; the two are kept
            // separately.
            get { return _MEI107_ID_ObjectList; }
            set
            {
                _MEI107_ID_ObjectList = value;

            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        private clsObjectIdList _ObjectList;
        /// <summary>
        /// MEI ID List from the device
        /// </summary>
        public clsObjectIdList ObjectList
        {
            get { return _ObjectList; }
            set { _ObjectList = value; }
        }
    }
    /// <summary>
    /// Object List with attributs of an object in ModBus response
    /// </summary>
    public class clsResponseSubs
    {
        private byte _SubID;
        /// <summary>
        /// SubID of the response
        /// </summary>
        public byte SubID
        {
            get { return _SubID; }
            set { _SubID = value; }
        }

        /// <summary>
        /// At most 255, and not kept in step with ObjectData: setting one does not change the
        /// other.
        /// </summary>
        private byte _ObjectLength;
        /// <summary>
        /// Length of the object in Byte
        /// </summary>
        public byte ObjectLength
        {
            get { return _ObjectLength; }
            set { _ObjectLength = value; }
        }

        /// <summary>
        /// Starts empty, but a caller may assign null, after which ObjectData returns null.
        /// </summary>
        private List<byte> _ObjectData = new List<byte>();
        /// <summary>
        /// Databyte array of the object
        /// </summary>
        public List<byte> ObjectData
        {
            get { return _ObjectData; }
            set { _ObjectData = value; }
        }
    }

    /// <summary>
    /// Header of a Modbus reply
    /// </summary>
    public class clsResponseHeader
    {
        /// <summary>
        /// Modbus function code
        /// </summary>
        public const byte Functioncode = 0x6B;//107;

        /// <summary>
        /// Starts at 0x2; the setter stores any value unchanged.
        /// </summary>
        private byte _MEI_type = 0x2;
        /// <summary>
        /// MEI_Typ  always 0x2
        /// </summary>
        public byte MEI_type
        {
            get { return _MEI_type; }
            set { _MEI_type = value; }
        }

        private ushort _ObjectID;
        /// <summary>
        /// ObjectID
        /// </summary>
        public ushort ObjectID
        {
            get { return _ObjectID; }
            set { _ObjectID = value; }
        }

        private byte _MoreFollows;
        /// <summary>
        /// Indicates that there is more data to be retrieved
        /// </summary>
        public byte MoreFollows
        {
            get { return _MoreFollows; }
            set { _MoreFollows = value; }
        }

        private byte _NextSubID;
        /// <summary>
        /// SubID of the next object in a fragmented object
        /// </summary>
        public byte NextSubID
        {
            get { return _NextSubID; }
            set { _NextSubID = value; }
        }

        /// <summary>
        /// Independent of ResponseSubs.Count in derived classes; nothing here keeps the two equal.
        /// </summary>
        private byte _NumberOfObjects;
        /// <summary>
        /// Number of Objects in the response
        /// </summary>
        public byte NumberOfObjects
        {
            get { return _NumberOfObjects; }
            set { _NumberOfObjects = value; }
        }

    }

    /// <summary>
    /// Modbus object with all atributes
    /// </summary>
    public class clsResponseObject : clsResponseHeader
    {

        /// <summary>
        /// List with all objects in the modbus response
        /// </summary>
        public List<clsResponseSubs> ResponseSubs = new List<clsResponseSubs>();

    }

    /// <summary>
    /// Object class 
    /// </summary>
    public class clsObject : clsResponseObject
    {
        /// <summary>
        /// Stored independently; nothing here checks that it matches which of the typed members
        /// below is set.
        /// </summary>
        private ObjectTypes _ObjectType;
        /// <summary>
        /// Object type
        /// </summary>
        public ObjectTypes ObjectType
        {
            get { return _ObjectType; }
            set { _ObjectType = value; }
        }


        /// <summary>
        /// The typed members below are all null until assigned, and more than one may be set at
        /// once.
        /// </summary>
        private clsObjectMenuProperties _ObjectMenuProperties;
        /// <summary>
        /// Object properties
        /// </summary>
        public clsObjectMenuProperties ObjectMenuProperties
        {
            get { return _ObjectMenuProperties; }
            set { _ObjectMenuProperties = value; }
        }

        private clsObjectMenu _ObjectMenu;
        /// <summary>
        /// Object Menu
        /// </summary>
        public clsObjectMenu ObjectMenu
        {
            get { return _ObjectMenu; }
            set { _ObjectMenu = value; }
        }

        private clsObjectIdList _ObjectIdList;
        /// <summary>
        /// Object list
        /// </summary>
        public clsObjectIdList ObjectIdList
        {
            get { return _ObjectIdList; }
            set { _ObjectIdList = value; }
        }

        private clsObjectData _DataObject;
        /// <summary>
        /// Data Objekt
        /// </summary>
        public clsObjectData DataObject
        {
            get { return _DataObject; }
            set { _DataObject = value; }
        }

        private clsObjectText _ObjectText;
        /// <summary>
        /// Text  
        /// </summary>
        public clsObjectText ObjectText
        {
            get { return _ObjectText; }
            set { _ObjectText = value; }
        }
    }

    /// <summary>
    /// Object with parameters
    /// </summary>
    public class clsObjectData : clsObjectHeader
    {
        /// <summary>
        /// At most 255 and independent of ParameterList.Count.
        /// </summary>
        private byte _NumberOfParameter;
        /// <summary>
        /// Number of parameters in the modbus response
        /// </summary>
        public byte NumberOfParameter
        {
            get { return _NumberOfParameter; }
            set { _NumberOfParameter = value; }
        }

        private ushort _idAssistantTable;
        /// <summary>
        /// object containing the assistant tables
        /// </summary>
        public ushort idAssistantTable
        {
            get { return _idAssistantTable; }
            set { _idAssistantTable = value; }
        }
        /// <summary>
        /// Starts empty, but a caller may replace it with null.
        /// </summary>
        private List<clsParameter> _ParameterList = new List<clsParameter>();
        /// <summary>
        /// List with all parameters from the object
        /// </summary>
        public List<clsParameter> ParameterList
        {
            get { return _ParameterList; }
            set { _ParameterList = value; }
        }
    }

    /// <summary>
    /// Parameter of an object
    /// </summary>
    public class clsParameter
    {
        private byte _AccessLevel;
        public byte AccessLevel
        {
            get { return _AccessLevel; }
            set { _AccessLevel = value; }
        }

        private MOChange_t _MOCange_t;
        public MOChange_t MOCange_t
        {
            get { return _MOCange_t; }
            set { _MOCange_t = value; }
        }

        /// <summary>
        /// Reads as MBDaten_NA (0) until set.
        /// </summary>
        private MBDaten _ParameterPropertiesType;
        /// <summary>
        /// Typ of the parameter
        /// </summary>
        public MBDaten ParameterPropertiesType
        {
            get { return _ParameterPropertiesType; }
            set { _ParameterPropertiesType = value; }
        }

        private MSDTyp _ParameterPropertiesSource;
        /// <summary>
        /// Source der Parameter
        /// </summary>
        public MSDTyp ParameterPropertiesSource
        {
            get { return _ParameterPropertiesSource; }
            set { _ParameterPropertiesSource = value; }
        }

        private MSDTyp _ParameterPropertiesMin;
        public MSDTyp ParameterPropertiesMin
        {
            get { return _ParameterPropertiesMin; }
            set { _ParameterPropertiesMin = value; }
        }

        private MSDTyp _ParameterPropertiesMax;
        public MSDTyp ParameterPropertiesMax
        {
            get { return _ParameterPropertiesMax; }
            set { _ParameterPropertiesMax = value; }
        }

        private byte _ParameterSource;
        public byte ParameterSource
        {
            get { return _ParameterSource; }
            set { _ParameterSource = value; }
        }

        private Int64 _Parameter;
        public Int64 Parameter
        {
            get { return _Parameter; }
            set { _Parameter = value; }
        }

        /// <summary>
        /// Neither limit is checked by any setter in this class, so Parameter may lie outside
        /// LimitMin to LimitMax.
        /// </summary>
        private Int64 _LimitMin;
        /// <summary>
        /// Untergrenze des Paramters (Wertebereichsbegrenzung) Minimum parameter value
        /// </summary>
        public Int64 LimitMin
        {
            get { return _LimitMin; }
            set { _LimitMin = value; }
        }

        private Int64 _LimitMax;
        /// <summary>
        /// Obergrenze des Paramters (Wertebereichsbegrenzung) Maximum parameter shall be
        /// </summary>
        public Int64 LimitMax
        {
            get { return _LimitMax; }
            set { _LimitMax = value; }
        }
        /// <summary>
        /// Starts empty and never becomes null: the setter either stores the result of Replace with
        /// NUL characters removed or throws on null.
        /// </summary>
        private string _Description = "";
        public string Description
        {
            get { return _Description; }
            set { _Description = value.Replace("\0", ""); }
        }

        /// <summary>
        /// Same rule as Description: never null, NUL characters removed.
        /// </summary>
        private string _Unit = "";
        public string Unit
        {
            get { return _Unit; }
            set { _Unit = value.Replace("\0", ""); }
        }

        private Int64 _Mask;
        public Int64 Mask
        {
            get { return _Mask; }
            set { _Mask = value; }
        }

        /// <summary>
        /// Treats the value as a 16-bit two's complement word: 0x7FFF stays 32767, 0x8000 becomes
        /// -32768 and 0xFFFE becomes -2. Values from 0x10000 up are also shifted down once by
        /// 0x10000, so 0x10000 gives 0, and negative input is stored unchanged.
        /// </summary>
        private Int64 _a;
        public Int64 a
        {
            get { return _a; }
            set
            {
                if (value < 0x8000)
                {
                    _a = value;
                }
                else
                {
                    _a = value - 0x10000;
                }
            }
        }

        /// <summary>
        /// 8-bit form of the same rule: 0x7F stays 127, 0x80 becomes -128 and 0xFF becomes -1;
        /// 0x100 gives 0, and negative input is stored unchanged.
        /// </summary>
        private Int64 _b;
        /// <summary>
        /// Parameter b
        /// </summary>
        public Int64 b
        {
            get { return _b; }
            set
            {
                if (value < 0x80)
                {
                    _b = value;
                }
                else
                {
                    _b = value - 0x100;
                }
            }
        }

        /// <summary>
        /// Same 16-bit sign extension as a, so 0xFFFF becomes -1.
        /// </summary>
        private Int64 _c;
        public Int64 c
        {
            get { return _c; }
            set
            {
                if (value < 0x8000)
                {
                    _c = value;
                }
                else
                {
                    _c = value - 0x10000;
                }
            }
        }

        /// <summary>
        /// d and e are stored without sign extension, unlike a, b and c.
        /// </summary>
        private Int64 _d;
        public Int64 d
        {
            get { return _d; }
            set { _d = value; }
        }

        private Int64 _e;
        public Int64 e
        {
            get { return _e; }
            set { _e = value; }
        }

        /// <summary>
        /// Setting the ID does not fill EnumData; the two are kept separately.
        /// </summary>
        private ushort _IdEnumTable;
        /// <summary>
        /// id Enum table
        /// </summary>
        public ushort IdEnumTable
        {
            get { return _IdEnumTable; }
            set { _IdEnumTable = value; }
        }

        /// <summary>
        /// Starts empty, but a caller may replace it with null.
        /// </summary>
        private List<clsEnumObject> _EnumData = new List<clsEnumObject>();
        /// <summary>
        /// EnumData of the parameter
        /// </summary>
        public List<clsEnumObject> EnumData
        {
            get { return _EnumData; }
            set { _EnumData = value; }
        }
    }

    /// <summary>
    /// Hearder for an Menu Objekt
    /// </summary>
    public class clsObjectHeader
    {
        private ushort _MEI107_ObjectID;
        public ushort MEI107_ObjectID
        {
            get { return _MEI107_ObjectID; }
            set { _MEI107_ObjectID = value; }
        }

        private ObjectTypes _ObjectType;

        public ObjectTypes ObjectType
        {
            get { return _ObjectType; }
            set { _ObjectType = value; }
        }

        private ushort _ObjectVersion;
        public ushort ObjectVersion
        {
            get { return _ObjectVersion; }
            set { _ObjectVersion = value; }
        }

        private ushort _ParameterProperties;
        public ushort ParameterProperties
        {
            get { return _ParameterProperties; }
            set { _ParameterProperties = value; }
        }

        private ushort _MEI107_MultiPageID;
        public ushort MEI107_MultiPageID
        {
            get { return _MEI107_MultiPageID; }
            set { _MEI107_MultiPageID = value; }
        }

        private ushort _MEI107_HelpObjectID;
        public ushort MEI107_HelpObjectID
        {
            get { return _MEI107_HelpObjectID; }
            set { _MEI107_HelpObjectID = value; }
        }

        private MOStats _ObjectStatus;
        public MOStats ObjectStatus
        {
            get { return _ObjectStatus; }
            set { _ObjectStatus = value; }
        }
    }

    /// <summary>
    /// Menu Object for Parameters
    /// </summary>
    public class clsObjectMenu : clsObjectHeader
    {
        private ushort _ObjectListID;
        public ushort ObjectListID
        {
            get { return _ObjectListID; }
            set { _ObjectListID = value; }
        }
        private byte _SourceTopLevelMenu;
        public byte SourceTopLevelMenu
        {
            get { return _SourceTopLevelMenu; }
            set { _SourceTopLevelMenu = value; }
        }


        private ushort _IdTopLevelMenu;
        public ushort IdTopLevelMenu
        {
            get { return _IdTopLevelMenu; }
            set { _IdTopLevelMenu = value; }
        }


        /// <summary>
        /// Null until first set; assigning null throws NullReferenceException, and NUL characters
        /// are removed.
        /// </summary>
        private string _MenuTitle;
        public string MenuTitle
        {
            get { return _MenuTitle; }
            set { _MenuTitle = value.Replace("\0", ""); }
        }
    }

    /// <summary>
    /// Menu Objetc for Text content
    /// </summary>
    public class clsObjectText : clsObjectHeader
    {
        /// <summary>
        /// Null until first set; assigning null throws NullReferenceException, and NUL characters
        /// are removed.
        /// </summary>
        private string _ShortText;
        public string ShortText
        {
            get { return _ShortText; }
            set { _ShortText = value.Replace("\0", ""); }
        }

        private ushort _picNumber;
        public ushort picNumber
        {
            get { return _picNumber; }
            set { _picNumber = value; }
        }

        /// <summary>
        /// Not tied to the number of stored texts; nothing here keeps the two equal.
        /// </summary>
        private byte _NumberOfTextFragments;
        public byte NumberOfTextFragments
        {
            get { return _NumberOfTextFragments; }
            set { _NumberOfTextFragments = value; }
        }

        /// <summary>
        /// Write-only: each assignment appends one entry with NUL characters removed instead of
        /// replacing the list, so assigning the same text twice stores it twice, and null throws.
        /// </summary>
        private List<string> _Text = new List<string>();
        public string AddText
        {
            set { _Text.Add(value.Replace("\0", "")); }
        }

        /// <summary>
        /// Clear Texte 
        /// </summary>
        public void ClearText()
        {
            // AddText only appends, so fragments from an earlier read stay until cleared here.
            _Text.Clear();
        }
        /// <summary>
        /// Texte retur
        /// </summary>
        public List<string> GetText
        {
            // Returns the stored list itself, not a copy: changes made through it alter this
            // object's text, and later AddText calls show up in it.
            get { return _Text; }
        }

    }

    /// <summary>
    /// Object to save the IDs of an object list
    /// </summary>
    public class clsObjectIdList
    {
        private ushort _MEI107_ListId;
        public ushort MEI107_ListId
        {
            get { return _MEI107_ListId; }
            set { _MEI107_ListId = value; }
        }

        private ObjectTypes _ObjectType;
        public ObjectTypes ObjectType
        {
            get { return _ObjectType; }
            set { _ObjectType = value; }
        }

        private ushort _ObjectVersion;
        public ushort ObjectVersion
        {
            get { return _ObjectVersion; }
            set { _ObjectVersion = value; }
        }

        /// <summary>
        /// At most 255 and independent of the counts of the three lists below.
        /// </summary>
        private byte _NumberOfObjects;
        public byte NumberOfObjects
        {
            get { return _NumberOfObjects; }
            set { _NumberOfObjects = value; }
        }

        /// <summary>
        /// AccessLevelOfObjects, SourceOfObjects and IDs are separate lists; nothing here keeps
        /// them the same length or in the same order.
        /// </summary>
        private List<int> _AccessLevelOfObjects = new List<int>();
        public List<int> AccessLevelOfObjects
        {
            get { return _AccessLevelOfObjects; }
            set { _AccessLevelOfObjects = value; }
        }

        private List<int> _SourceOfObjects = new List<int>();
        public List<int> SourceOfObjects
        {
            get { return _SourceOfObjects; }
            set { _SourceOfObjects = value; }
        }

        private List<int> _IDs = new List<int>();
        public List<int> IDs
        {
            get { return _IDs; }
            set { _IDs = value; }
        }
    }

    /// <summary>
    /// Enum list data object
    /// </summary>
    public class clsEnumData
    {
        private ushort _MEI107_ObjectID;
        public ushort MEI107_ObjectID
        {
            get { return _MEI107_ObjectID; }
            set { _MEI107_ObjectID = value; }
        }

        private ObjectTypes _ObjectType;
        public ObjectTypes ObjectType
        {
            get { return _ObjectType; }
            set { _ObjectType = value; }
        }

        private ushort _ObjectVersion;
        public ushort ObjectVersion
        {
            get { return _ObjectVersion; }
            set { _ObjectVersion = value; }
        }

        /// <summary>
        /// At most 255 and independent of EnumObjectList.Count.
        /// </summary>
        private byte _NumberOfParameter;
        public byte NumberOfParameter
        {
            get { return _NumberOfParameter; }
            set { _NumberOfParameter = value; }
        }

        public List<clsEnumObject> EnumObjectList = new List<clsEnumObject>();
    }


    /// <summary>
    /// enum object
    /// </summary>
    public class clsEnumObject
    {
        private int _EnumValue;
        /// <summary>
        /// Enumvalue
        /// </summary>
        public int EnumValue
        {
            get { return _EnumValue; }
            set { _EnumValue = value; }
        }

        /// <summary>
        /// Never null: starts empty, and the setter either stores the value with NUL characters
        /// removed or throws on null.
        /// </summary>
        private string _EnumDescription = "";
        public string EnumDescription
        {
            get { return _EnumDescription; }
            set { _EnumDescription = value.Replace("\0", ""); }
        }
    }
    #endregion clsObjects
}
