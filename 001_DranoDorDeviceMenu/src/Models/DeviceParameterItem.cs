using System;
using System.Collections.Generic;

namespace DranoDor.DeviceMenu.Models
{

    /// <summary>
    /// A single device value with its register, texts, access level and display hints. AccessLevel
    /// defaults to 0, so a parameter also goes into the user data set unless it is set above 2.
    /// </summary>
    public class DeviceParameterItem:Base
    {
        private System.String _ThresholdMin;
        private System.String _ThresholdMax;

        /// <summary>
        /// The enum default 0 is not a defined MENU_TYPE, so the initializer sets PARAMETER.
        /// </summary>
        public MENU_TYPE MenuType { get; set; } = MENU_TYPE.PARAMETER;

        /// <summary>
        /// Enums starts empty and isEnum false, so a plain value needs no enum setup and getTextIds
        /// finds a list.
        /// </summary>
        public DeviceParameterItem()
        {
            Enums = new List<ParameterEnum>();
            isEnum = false;
        }

        public DeviceParameterItem(System.Guid id, System.Guid name, System.Guid description)
            :this()
        {
            ID = id;
            Name = name;
            Description = description;
        }

        public DeviceParameterItem(System.Guid id, System.Guid name, System.Guid description, int accessLevel, string version, string unit)
            :this(id, name, description)
        {
            AccessLevel = accessLevel;
            Version = version;
            Unit = unit;
        }

        public Guid ID { get; set; }
        /// <summary>
        /// Text id for menu name.
        /// </summary>
        public Guid Name { get; set; }
        /// <summary>
        /// Text id for menu description.
        /// </summary>
        public Guid Description { get; set; }
        /// <summary>
        /// Modbus register information
        /// </summary>
        public DeviceModbusRegisterItem ModbusRegisterItem { get; set; }
        /// <summary>
        /// Define whether a menu should show on the dashboard page
        /// </summary>
        public bool ShowOnDashboardTabPage { get; set; }
        /// <summary>
        /// Define whether a menu should show on the analysis page
        /// </summary>
        public bool ShowOnAnalysisTabPage { get; set; }
        /// <summary>
        /// Define whether a menu should show on the parameter page
        /// </summary>
        public bool ShowOnParameterTabPage { get; set; }
        /// <summary>
        /// Define whether a menu should be displayed in lower access levels
        /// </summary>
        public bool ShowOnLowerAccessLevel { get; set; }
        /// <summary>
        /// Define whether a parameter value is a enum
        /// </summary>
        public bool isEnum { get; set; }
        /// <summary>
        /// Enum collection object
        /// </summary>
        public List<ParameterEnum> Enums { get; set; }
        /// <summary>
        /// Define the access level
        /// </summary>
        public int AccessLevel { get; set; }
        /// <summary>
        /// Holds the parameter version number
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Holds the measurement unit of the parameter. Possible values siemens/meter
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// Holds the minimal value of the parameter
        /// </summary>
        public System.String RangeMin { get; set; }
        /// <summary>
        /// The text reference for RangeMin
        /// </summary>
        public Nullable<System.Guid> ID_RangeMin { get; set; }
        /// <summary>
        /// Holds the maximal value of the parameter
        /// </summary>
        public System.String RangeMax { get; set; }
        /// <summary>
        /// The text reference for RangeMax
        /// </summary>
        public Nullable<System.Guid> ID_RangeMax { get; set; }
        /// <summary>
        /// Holds the minimal value of the parameter. Used to calculate colors/percentage
        /// </summary>
        public System.String ThresholdMin {
            get
            {
                return _ThresholdMin;
            }
            // An empty string is stored as null, so only null means no threshold.
            set
            {

                if (value == null)
                    _ThresholdMin = null;
                else
                    if (value.Length == 0)
                    _ThresholdMin = null;
                else
                    _ThresholdMin = value;
            }
        }
        /// <summary>
        /// Holds the maximal value of the parameter. Used to calculate colors/percentage
        /// </summary>
        public System.String ThresholdMax {
            get
            {
                return _ThresholdMax;
            }
            // Follows the same rule as ThresholdMin: an empty string becomes null.
            set
            {
                if (value == null)
                    _ThresholdMax = null;
                else
                    if (value.Length == 0)
                    _ThresholdMax = null;
                else
                    _ThresholdMax = value;

            }
        }
        /// <summary>
        /// Holds the real number count on the display
        /// </summary>
        public int Decimals { get; set; }
        /// <summary>
        /// Divider from modbus register value to display
        /// </summary>
        public double Divisor { get; set; }

        /// <summary>
        /// Holds metadata for all design based property's like background colors, icons, position, etc.
        /// </summary>
        public DesignProperty Design { get; set; }

        /// <summary>
        /// Collects Name, then Description when asked, then the name of every enum entry regardless
        /// of the flag. ModbusRegisterItem and Design add nothing.
        /// </summary>
        public override List<Guid?> getTextIds(bool withDrescription)
        {
            List<Guid?> list = new List<Guid?>();

            list.Add(Name);
            if (withDrescription)
                list.Add(Description);

            if (Enums != null)
            {
                foreach (ParameterEnum e in Enums)
                {
                    list.AddRange(e.getTextIds(withDrescription).ToArray());
                }
            }

            return list;
        }

        public int PositionIndex { get; set; }
        
    }
}
