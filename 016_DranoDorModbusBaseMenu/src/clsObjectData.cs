/*
 * Models a data object and its parameters. clsObjectData adds a parameter count, an
 * assistant-table ID and a list of clsParameter entries to the fields it inherits from
 * clsObjectHeader. Each clsParameter holds a value, a minimum and maximum limit, a mask, five
 * further values a to e, a description, a unit and an enumeration list. Most setters store their
 * value unchanged. The setters of a, b and c turn unsigned register values into signed ones, and
 * the text setters strip NUL characters.
 */
using System;
using System.Collections.Generic;

namespace DranoDor.ModbusBase.Menu
{
    public class clsObjectData : clsObjectHeader
    {
        #region Zugriffsmethoden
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

        public UInt16 idAssistantTable
        {
            get
            {
                return _idAssistantTable;
            }

            set
            {
                _idAssistantTable = value;
            }
        }

        public List<clsParameter> ParameterList
        {
            get
            {
                return _ParameterList;
            }

            set
            {
                _ParameterList = value;
            }
        }
        #endregion

        /// <summary>
        /// Stored as given and not updated when ParameterList changes, so it can differ from
        /// ParameterList.Count.
        /// </summary>
        private byte _NumberOfParameter;
        private UInt16 _idAssistantTable;

        /// <summary>
        /// Starts empty. The ParameterList setter swaps in the caller's list reference, so later
        /// changes the caller makes to that list show up here.
        /// </summary>
        List<clsParameter> _ParameterList = new List<clsParameter>();
    }

    /// <summary>
    /// One parameter read from a data object. Apart from the sign handling in a, b and c and the
    /// NUL stripping in Description and Unit, every setter stores its value unchanged.
    /// </summary>
    public class clsParameter
    {
        /// <summary>
        /// Defaults to 0 and MOCange_t defaults to MOChange_t.Readonly, so a parameter whose fields
        /// are never set reads as level 0 and Readonly.
        /// </summary>
        private byte _AccessLevel=0x00;

        private MOChange_t _MOCange_t = MOChange_t.Readonly;



        /// <summary>
        /// Only ParameterPropertiesType is created up front; the three MSDTyp fields below keep
        /// their default until assigned.
        /// </summary>
        private MBDaten _ParameterPropertiesType = new MBDaten();
        private MSDTyp _ParameterPropertiesSource;
        private MSDTyp _ParameterPropertiesMin;
        private MSDTyp _ParameterPropertiesMax;
        private byte _ParameterSource;
        private Int64 _Parameter;
        private Int64 _LimitMin;
        private Int64 _LimitMax;
        private Int64 _Mask;
        /// <summary>
        /// The setters keep a, b and c sign-converted; d and e hold whatever is assigned.
        /// </summary>
        private Int64 _a;
        private Int64 _b;
        private Int64 _c;
        private Int64 _d;
        private Int64 _e;
        private string _Description = "";
        private string _Unit = "";
        private UInt16 _IdEnumTable;

        /// <summary>
        /// Starts empty. The EnumData setter replaces the list reference and does not copy entries.
        /// </summary>
        private List<clsEnumObject> _EnumData = new List<clsEnumObject>();

        public byte AccessLevel
        {
            get
            {
                return _AccessLevel;
            }

            set
            {
                _AccessLevel = value;
            }
        }

        public MOChange_t MOCange_t
        {
            get
            {
                return _MOCange_t;
            }

            set
            {
                _MOCange_t = value;
            }
        }

        public MBDaten ParameterPropertiesType
        {
            get
            {
                return _ParameterPropertiesType;
            }

            set
            {
                _ParameterPropertiesType = value;
            }
        }

        public MSDTyp ParameterPropertiesSource
        {
            get
            {
                return _ParameterPropertiesSource;
            }

            set
            {
                _ParameterPropertiesSource = value;
            }
        }

        public MSDTyp ParameterPropertiesMin
        {
            get
            {
                return _ParameterPropertiesMin;
            }

            set
            {
                _ParameterPropertiesMin = value;
            }
        }

        public MSDTyp ParameterPropertiesMax
        {
            get
            {
                return _ParameterPropertiesMax;
            }

            set
            {
                _ParameterPropertiesMax = value;
            }
        }

        public byte ParameterSource
        {
            get
            {
                return _ParameterSource;
            }

            set
            {
                _ParameterSource = value;
            }
        }

        public long Parameter
        {
            get
            {
                return _Parameter;
            }

            set
            {
                _Parameter = value;
            }
        }

        public long LimitMin
        {
            get
            {
                return _LimitMin;
            }

            set
            {
                _LimitMin = value;
            }
        }

        public long LimitMax
        {
            get
            {
                return _LimitMax;
            }

            set
            {
                _LimitMax = value;
            }
        }

        public long Mask
        {
            get
            {
                return _Mask;
            }

            set
            {
                _Mask = value;
            }
        }

        public long a
        {
            get
            {
                return _a;
            }

            // Reads the value as a 16-bit two's-complement number. 0x0000 to 0x7FFF stay as they
            // are, while 0x8000 to 0xFFFF have 0x10000 subtracted, so 0xFFFF (65535) becomes -1
            // and 0x8000 becomes -32768. Negative inputs pass through unchanged, and values above
            // 0xFFFF are shifted down only once, so 0x10005 becomes 5.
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

        public long b
        {
            get
            {
                return _b;
            }

            // The same conversion at 8-bit width. Values below 0x80 are kept and 0x80 to 0xFF lose
            // 0x100, so 0xFF becomes -1 and 0x80 becomes -128. Inputs from 0x100 up are not
            // reduced into byte range, so 0x100 becomes 0.
            set
            {
                if (value < 0x0080)
                {
                    _b = value;
                }
                else
                {
                    _b = value - 0x100;
                }
            }
        }

        public long c
        {
            get
            {
                return _c;
            }

            // The same 16-bit sign conversion as a: 0xFFFE becomes -2, while 0x1234 stays 0x1234.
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

        public long d
        {
            get
            {
                return _d;
            }

            // Unlike a, b and c, d and e get no sign conversion, so 0xFFFF stays 65535.
            set
            {
                _d = value;
            }
        }

        public long e
        {
            get
            {
                return _e;
            }

            set
            {
                _e = value;
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }

            // Strips NUL characters, so padded text such as "Speed\0\0" becomes "Speed". Unit does
            // the same, and both setters throw NullReferenceException on null.
            set
            {
                _Description = value.Replace("\0", "");
            }
        }

        public string Unit
        {
            get
            {
                return _Unit;
            }

            set
            {
                _Unit = value.Replace("\0", "");
            }
        }

        public UInt16 IdEnumTable
        {
            get
            {
                return _IdEnumTable;
            }

            set
            {
                _IdEnumTable = value;
            }
        }

        public List<clsEnumObject> EnumData
        {
            get
            {
                return _EnumData;
            }

            set
            {
                _EnumData = value;
            }
        }
    }
}
