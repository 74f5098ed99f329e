namespace DranoDor.LorneNix.Standard.Protocol
{
    /// <summary>
    /// Bit values, so several entry types can be combined in one mask.
    /// </summary>
    public enum PROTOCOL_ENTRY_TYPE : int
    {
        /// <summary>
        ///  nach Fehlerkommen ein Mal protokollieren.
        /// </summary>
        ERROR_COMING = 0x01,

        /// <summary>
        ///  nach Fehlerrückgang ein Mal protokollieren.
        /// </summary>
        ERROR_GOING = 0x02,

        /// <summary>
        ///  nach Warnungskommen ein Mal protokollieren.
        /// </summary>
        WARNING_COMING = 0x04,

        /// <summary>
        ///  nach Warnungsrückgang ein Mal protokollieren.
        /// </summary>
        WARNING_GOING = 0x08,
    }
    /// <summary>
    /// Sequential codes, not bits; SILENT entries are not written to the log.
    /// </summary>
    public enum PROTOCOL_FAULT_STATE : int
    {
        /// <summary>
        ///  Informationszustand
        /// </summary>
        MCAPP_FAULT_STATE_INFO = 0x01,

        /// <summary>
        ///  Warnungszustand
        /// </summary>
        MCAPP_FAULT_STATE_WARNING = 0x02,

        /// <summary>
        ///  Fehlerzustand
        /// </summary>
        MCAPP_FAULT_STATE_ERROR = 0x03,

        /// <summary>
        ///  Kein Fehlerzustand 
        /// </summary>
        /// <remarks>lautlos, nicht im Protokoll speichern</remarks>
        MCAPP_FAULT_STATE_SILENT = 0x04,
    }
    /// <summary>
    /// Fault codes 0x01 to 0x42, with no gaps; codes 0x31 and up belong to the PFC stage.
    /// </summary>
    public enum PROTOCOL_FAULT_TYPE : int
    {
        /// <summary>
        /// Strom - Hohe Last
        /// </summary>
        MCAPP_FAULTID_CURRENT_HIGH = 0x01,

        /// <summary>
        /// Strom - Hohe Last (moving average)
        /// </summary>
        MCAPP_FAULTID_CURRENT_SLOWHIGH = 0x02,

        /// <summary>
        /// Zwischenkreisspannung - Hohe Last
        /// </summary>
        MCAPP_FAULTID_VOLTAGE_ZK1_HIGH = 0x03,

        /// <summary>
        /// Zwischenkreisspannung - Hohe Last vom AFE
        /// </summary>
        MCAPP_FAULTID_VOLTAGE_ZK2_HIGH = 0x04,

        /// <summary>
        /// Zwischenkreisspannung - Niedrige Last
        /// </summary>
        MCAPP_FAULTID_VOLTAGE_ZK_LOW = 0x05,

        /// <summary>
        /// Eingangsspannung - Hohe Last
        /// </summary>
        MCAPP_FAULTID_VOLTAGE_IN_HIGH = 0x06,

        /// <summary>
        /// Eingangsspannung - Niedrige Last
        /// </summary>
        MCAPP_FAULTID_VOLTAGE_IN_LOW = 0x07,

        /// <summary>
        /// Fehler - Phasenasymmetrie 
        /// </summary>
        MCAPP_FAULTID_PHASE = 0x08,

        /// <summary>
        /// Fehler beim vollständigen Start 
        /// </summary>
        MCAPP_FAULTID_GRID = 0x09,

        /// <summary>
        /// Fehler momentane Stromgrenze 
        /// </summary>
        MCAPP_FAULTID_LIMIT_CURRENT = 0x0A,

        /// <summary>
        /// Fehler momentane Spannungsgrenze
        /// </summary>
        MCAPP_FAULTID_LIMIT_VOLTAGE = 0x0B,

        /// <summary>
        ///  Fehler momentane Leistungsgrenze - Motor und Generator
        /// </summary>
        MCAPP_FAULTID_LIMIT_POWER = 0x0C,

        /// <summary>
        /// Fehler - Leistungsreduzierung
        /// </summary>
        MCAPP_FAULTID_LIMIT_DERATING = 0x0D,

        /// <summary>
        /// Fehler - Momentane Winkelgrenze
        /// </summary>
        MCAPP_FAULTID_ANGLE = 0x0E,

        /// <summary>
        /// Fehler blockierter Rotor während des Betriebs
        /// </summary>
        MCAPP_FAULTID_LOCKEDROTOR = 0x0F,

        /// <summary>
        /// Fehler blockierter Rotor während des Anlaufs
        /// </summary>
        MCAPP_FAULTID_LOCKEDROTOR_STARTREV = 0x10,

        /// <summary>
        /// Fehler im Leistungsmodul
        /// </summary>
        MCAPP_FAULTID_MODULE_FAULT = 0x11,

        /// <summary>
        /// Fehler in der Versorgung des Leistungsmoduls
        /// </summary>
        MCAPP_FAULTID_MODULE_READY = 0x12,

        /// <summary>
        /// Fehler Leistungsmodul - Laden von Treibern
        /// </summary>
        MCAPP_FAULTID_MODULE_DRIVERLOADING = 0x13,

        /// <summary>
        /// Fehler "Enable to Gate" 
        /// </summary>
        MCAPP_FAULTID_E2G_DRIVER = 0x14,

        /// <summary>
        /// Fehler "Enable to Gate", Motorstrom
        /// </summary>
        MCAPP_FAULTID_E2G_CURRENT = 0x15,

        /// <summary>
        /// Falsche Drehrichtung
        /// </summary>
        MCAPP_FAULTID_ROTATIONDIRECTION = 0x16,

        /// <summary>
        /// Stillstandstrom
        /// </summary>
        MCAPP_FAULTID_MOTORSTART_CURRENT = 0x17,

        /// <summary>
        /// Stillstandsdrehzahl
        /// </summary>
        MCAPP_FAULTID_MOTORSTART_SPEED = 0x18,

        /// <summary>
        /// Thermischer Motorschutz
        /// </summary>
        MCAPP_FAULTID_THERMALPROTECTION = 0x19,

        /// <summary>
        /// Temperaturfehler Sensor 1
        /// </summary>
        MCAPP_FAULTID_TEMPERATURE1 = 0x1A,

        /// <summary>
        /// Temperaturfehler Sensor 2
        /// </summary>
        MCAPP_FAULTID_TEMPERATURE2 = 0x1B,

        /// <summary>
        /// Temperaturfehler Sensor 3
        /// </summary>
        MCAPP_FAULTID_TEMPERATURE3 = 0x1C,

        /// <summary>
        /// Temperaturfehler Sensor 4
        /// </summary>
        MCAPP_FAULTID_TEMPERATURE4 = 0x1D,

        /// <summary>
        /// Temperaturfehler Sensor 5
        /// </summary>
        MCAPP_FAULTID_TEMPERATURE5 = 0x1E,

        /// <summary>
        /// Temperaturfehler Sensor 6
        /// </summary>
        MCAPP_FAULTID_TEMPERATURE6 = 0x1F,

        /// <summary>
        /// Temperaturfehler Sensor 7
        /// </summary>
        MCAPP_FAULTID_TEMPERATURE7 = 0x20,

        /// <summary>
        /// Temperaturfehler Sensor 8
        /// </summary>
        MCAPP_FAULTID_TEMPERATURE8 = 0x21,

        /// <summary>
        /// Systemparameter - Motorauswahl
        /// </summary>
        MCAPP_FAULTID_MCSYSTEM_PARAM = 0x22,

        /// <summary>
        /// Systemparameter - Strommessung Motor
        /// </summary>
        MCAPP_FAULTID_MCSYSTEM_CURRENTCALIB = 0x23,

        /// <summary>
        /// Fehler momentane Überlastungsgrenze 
        /// </summary>
        MCAPP_FAULTID_LIMIT_OVERLOAD = 0x24,

        /// <summary>
        /// Fehler Versorgungsunterbrechung 
        /// </summary>
        MCAPP_FAULTID_SUPP_DIP_LO = 0x25,

        /// <summary>
        /// Fehler Versorgung ist wiedergekehrt
        /// </summary>
        MCAPP_FAULTID_SUPP_DIP_HI = 0x26,

        /// <summary>
        /// Fehler Auswahl Umrichtermodul
        /// </summary>
        MCAPP_FAULTID_MCSELECTION = 0x27,

        /// <summary>
        /// CRC Motordaten-Parametersatz
        /// </summary>
        MCAPP_FAULTID_PARAMSETCRC = 0x28,

        /// <summary>
        /// X-Achse Schwingungsamplitude
        /// </summary>
        MCAPP_FAULTID_VIBRATION_LIMIT_X = 0x29,

        /// <summary>
        /// Y-Achse Schwingungsamplitude
        /// </summary>
        MCAPP_FAULTID_VIBRATION_LIMIT_Y = 0x2A,

        /// <summary>
        /// Z-Achse Schwingungsamplitude
        /// </summary>
        MCAPP_FAULTID_VIBRATION_LIMIT_Z = 0x2B,

        /// <summary>
        /// Fehler Schwingungssensor
        /// </summary>
        MCAPP_FAULTID_VIBRATION_SENSOR_FAULT = 0x2C,

        /// <summary>
        /// Lebensdauerüberwachung
        /// </summary>
        MCAPP_FAULTID_LIFETIME_PARAM = 0x2D,

        /// <summary>
        /// Lebensdauergrenze Temperatur
        /// </summary>
        MCAPP_FAULTID_LIFETIME_LIMIT = 0x2E,

        /// <summary>
        /// Kommunikationswatchdog
        /// </summary>
        MCAPP_FAULTID_COMWDG = 0x2F,

        /// <summary>
        /// Momentane Spannungsgrenze SR fail save
        /// </summary>
        MCAPP_FAULTID_SR_FAIL_SAFE = 0x30,

        /// <summary>
        /// PFC: Allgemeiner Fehler PFC 
        /// </summary>
        MCAPP_FAULTID_PFC_GENERAL = 0x31,

        /// <summary>
        /// PFC: Scheitelstrom
        /// </summary>
        MCAPP_FAULTID_PFC_CURRENT_HIGH = 0x32,
        /// <summary>
        /// PFC: Aktiverstrom
        /// </summary>
        MCAPP_FAULTID_PFC_CURRENT_RMSHIGH = 0x33,

        /// <summary>
        /// PFC: Powermodule Error
        /// </summary>
        MCAPP_FAULTID_PFC_POWERMODULE = 0x34,

        /// <summary>
        /// PFC: Zwischenkreisspannung hoch
        /// </summary>
        MCAPP_FAULTID_PFC_VOLTAGE_ZK1_HIGH = 0x35,

        /// <summary>
        /// PFC: Eingangsspannung hoch
        /// </summary>
        MCAPP_FAULTID_PFC_VOLTAGE_IN_HIGH = 0x36,

        /// <summary>
        /// PFC: Eingangsspannung niedrig
        /// </summary>
        MCAPP_FAULTID_PFC_VOLTAGE_IN_LOW = 0x37,

        /// <summary>
        /// PFC: Leistungsgrenze
        /// </summary>
        MCAPP_FAULTID_PFC_LIMIT_POWER = 0x38,

        /// <summary>
        /// PFC: Spannungssensor Offset
        /// </summary>
        MCAPP_FAULTID_PFC_SYSTEM_VOLTAGECALIB = 0x39,

        /// <summary>
        /// PFC: Stromsensor Offset
        /// </summary>
        MCAPP_FAULTID_PFC_SYSTEM_CURRENTCALIB = 0x3A,

        /// <summary>
        /// PFC: Phasenasymmetrie
        /// </summary>
        MCAPP_FAULTID_PFC_PHASE = 0x3B,

        /// <summary>
        /// PFC: Parametersatz
        /// </summary>
        MCAPP_FAULTID_PFC_SYSTEM_PARAM = 0x3C,

        /// <summary>
        /// PFC: IRQ-Parametersatz
        /// </summary>
        MCAPP_FAULTID_PFC_SYSTEM_PARAMIRQ = 0x3D,

        /// <summary>
        /// PFC: Anlaufprozedur
        /// </summary>
        MCAPP_FAULTID_PFC_STARTUP = 0x3E,

        /// <summary>
        /// PFC: Powermodule Überlast
        /// </summary>
        MCAPP_FAULTID_PFC_TEMP_POWERMODULE = 0x3F,

        /// <summary>
        /// PFC: Parametersatz
        /// </summary>
        MCAPP_FAULTID_PFC_PARAMSET = 0x40,

        /// <summary>
        /// PFC: Parameterspeicher
        /// </summary>
        MCAPP_FAULTID_PFC_PARAM_FILESYS = 0x41,

        /// <summary>
        /// PFC: Auswahl PFC-Modul
        /// </summary>
        MCAPP_FAULTID_PFC_PFCSELECTION = 0x42,
    }
    /// <summary>
    /// Codes for the kinds of logged values.
    /// </summary>
    public enum PROTOCOL_ITEM_TYPE: int
    {
        AMBIENT_TEMP = 0x01,
        IGBT_TEMP = 0x02,
        DC_LINK_VOLT = 0x03,
        POWER = 0x04,
        MOTOR_CURRENT = 0x05,
        SPEED = 0x06,
        LAST_ERRORS = 0x07
    }

}
